/*
 * Imports a line-based list file into a repository. The first pass reads the whole list, rejects
 * commands that appear out of order and reports every file the list references. The second pass
 * replays the stored lines as a state machine. It creates or reuses documents, adds page images,
 * text and word locations, imports electronic files and briefcases, and applies template field
 * values. A private context object carries the run's state: the folder stack, the open document
 * (disposed whenever it is replaced), the pending template values, the volume, duplicate and OCR
 * options, and the autoname counter. Optional events let a caller receive the referenced-file
 * list, skip corrupted images, take over PDFs, run its own OCR and supply counter values.
 */
using Obnevio.DocumentServices;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using Obnevio.Imaging;
using LfImaging = Obnevio.Imaging;


namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Configure the public properties and events before calling ImportListFile, because each run
    /// copies RootPath, VolumeName and the autoname settings into a new context at its start. The
    /// counter advanced during a run stays in that context and is not written back to
    /// AutonameCounter.
    /// </summary>
    public sealed class ListImporter
    {
        // Allow import agent service to ignore invalid images.
        private static readonly int invalidCode = -2003292409;

        #region Constants
        /// <summary>
        /// The header, STARTFIELDS, ENDFIELDS, STARTLIST and ENDLIST keywords must make up the
        /// whole trimmed line. The other keywords only have to start the raw, untrimmed line, so
        /// their arguments can follow in parentheses.
        /// </summary>
        private const string IMPLIST_START = "OBNEVIO IMPORT LIST";
        private const string IMPLIST_DOCNAME = "DOCUMENT";
        private const string IMPLIST_STARTTEMPLATE = "STARTFIELDS";
        private const string IMPLIST_ENDTEMPLATE = "ENDFIELDS";
        private const string IMPLIST_STARTLIST = "STARTLIST";
        private const string IMPLIST_ENDLIST = "ENDLIST";
        private const string IMPLIST_FOLDERS = "FOLDERS";
        private const string IMPLIST_ELECTRONIC = "ELECTRONIC";
        private const string IMPLIST_BRIEFCASE = "BRIEFCASE";
        private const string IMPLIST_VOLUMENAME = "VOLUME";
        private const string IMPLIST_OVERWRITEDUPLICATE = "OVERWRITE";
        private const string IMPLIST_OCROPTION = "OCROPTION";
        /// <summary>
        /// Recognised only at the very first character of a line, because the comparison is a
        /// prefix match on the untrimmed text.
        /// </summary>
        private const string IMPLIST_COMMENT = ";";
        #endregion

        #region Types
        /// <summary>
        /// ReadHeader lasts until the header line. ReadCommand accepts keyword lines. ReadFile
        /// treats unrecognised lines between STARTLIST and ENDLIST as page lines. ReadTemplate
        /// takes the next line as a template name and then moves to ReadField, which collects each
        /// later line as a field value until ENDFIELDS.
        /// </summary>
        private enum ListImportParseState
        {
            ReadHeader,
            ReadCommand,
            ReadFile,
            ReadTemplate,
            ReadField
        };

        /// <summary>
        /// The values returned by ILInterpret. NoCommand means the line is data, and the current
        /// parse state decides what it is.
        /// </summary>
        private enum ListImporterCommand
        {
            NoCommand,
            Template,
            EndTemplate,
            StartList,
            EndList,
            DocName,
            Electronic,
            Folders,
            VolumeName,
            IndexOption,
            DuplicateOption,
            Briefcase,
            Start,
            Comment,
            OcrOption
        };

        /// <summary>
        /// NewFile is zero, so ILNewDocument tests for Overwrite with a bitwise AND against that
        /// flag.
        /// </summary>
        [Flags]
        private enum DuplicateOption
        {
            NewFile = 0,
            Overwrite = 1
        };

        /// <summary>
        /// Mutable state for one pass over the list. ImportListFile and ILValidateListFile each
        /// build their own instance, so settings changed during validation do not carry over to the
        /// import pass.
        /// </summary>
        private class ListImporterContext
        {
            private DocumentInfo workingDocument;
            private string templateName;

            /// <summary>
            /// The bottom entry is the root folder that ImportListFile pushes first. Each entry
            /// above it is a folder entered by a FOLDERS line.
            /// </summary>
            private Stack<FolderInfo> folders = new Stack<FolderInfo>();

            public ListImporterContext()
            {
                this.CurrentFieldValue = new List<string>();
                this.OCR = false;
                this.OcrLanguage = "ENGLISH";
                this.AutoOrient = false;
                this.OptimizationMode = OcrOptimizationMode.None;
            }

            public FolderInfo GetCurrentLFFolder()
            {
                // Throws if the stack is empty. The import pass pushes the root before any command
                // runs, and the validation pass never calls this.
                return this.folders.Peek();
            }

            public void FolderLevelUp()
            {
                // Keeps at least one entry, so extra empty FOLDERS lines leave the root in place
                // instead of emptying the stack.
                if (this.folders.Count > 1)
                {
                    this.folders.Pop();
                }
            }

            public void FolderLevelDown(FolderInfo folder)
            {
                this.folders.Push(folder);
            }

            /// <summary>
            /// Next value inserted for an autoname marker. It starts at AutonameCounter and
            /// ProcessName advances it.
            /// </summary>
            public long CounterValue { get; set; }
            /// <summary>
            /// Zero-padding width for the counter. A value of zero or less means no padding.
            /// </summary>
            public int CounterValueLength { get; set; }
            /// <summary>
            /// Base directory for resolving relative image, text, location and electronic file
            /// paths.
            /// </summary>
            public string WorkingDirectory { get; set; }

            /// <summary>
            /// Replacing the document disposes the previous one and resets PageNumber to 0.
            /// Assigning null is how an open document is released.
            /// </summary>
            public DocumentInfo CurrentDocument
            {
                get
                {
                    return this.workingDocument;
                }
                set
                {
                    // Only a change of reference triggers the dispose and the reset, so assigning
                    // the same instance again keeps PageNumber.
                    if (this.workingDocument != value)
                    {
                        if (this.workingDocument != null)
                            this.workingDocument.Dispose();
                        this.workingDocument = value;

                        this.PageNumber = 0;
                    }
                }
            }
            /// <summary>
            /// A new template name discards the values collected for the previous template.
            /// ILReadTemplate also clears the list explicitly, so a repeated name starts empty as
            /// well.
            /// </summary>
            public string CurrentTemplate
            {
                get
                {
                    return this.templateName;
                }
                set
                {
                    if (value != this.templateName)
                    {
                        this.CurrentFieldValue.Clear();
                        this.templateName = value;
                    }
                }
            }
            public string CurrentVolume { get; set; }
            /// <summary>
            /// Name used by the next document creation. It is set by DOCUMENT lines and overwritten
            /// by each ELECTRONIC line.
            /// </summary>
            public string CurrentLFDocumentName { get; set; }
            /// <summary>
            /// Positional field values, matched by index against the template's field order in
            /// ProcessFieldsData.
            /// </summary>
            public List<string> CurrentFieldValue { get; set; }
            /// <summary>
            /// Number of pages already in the current document. The next page is inserted at
            /// PageNumber + 1, because page numbers start at 1.
            /// </summary>
            public int PageNumber { get; set; }

            /// <summary>
            /// Set by OVERWRITE lines. It decides whether ILNewDocument reuses an existing document
            /// of the same name.
            /// </summary>
            public DuplicateOption CurrentDuplicateOption { get; set; }

            public bool OCR { get; set; }
            public string OcrLanguage { get; set; }
            public bool AutoOrient { get; set; }
            /// <summary>
            /// Raw orientation value from OCROPTION. It is passed only to the HandleOcr handler.
            /// </summary>
            public int Orientation { get; set; }
            public OcrOptimizationMode OptimizationMode { get; set; }
            /// <summary>
            /// Raw optimization number from OCROPTION. It is passed only to HandleOcr, while
            /// OptimizationMode drives the built-in engine.
            /// </summary>
            public int OptimizationModeInt { get; set; }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised once, after validation succeeds and before anything is imported, with every
        /// image, text, location, electronic and briefcase path found in the list.
        /// </summary>
        public delegate void AllReferencedFilesHandler(IEnumerable<string> allReferencedFiles);
        public event AllReferencedFilesHandler HandleAllReferencedFiles;

        public delegate void CorruptedImageHandler(string file, Exception error);
        public event CorruptedImageHandler HandleCorruptedImage;

        /// <summary>
        /// Called for electronic files whose extension ends in pdf. Setting cancel to true skips
        /// the built-in import and the save for that file.
        /// </summary>
        public delegate void ReferencedPDFFileHandler(string localfile, DocumentInfo document, ref bool cancel);
        public event ReferencedPDFFileHandler HandleReferencedPDF;

        /// <summary>
        /// When attached, replaces the built-in OCR engine. It receives the OCR settings and the
        /// image path and returns paths to a text file and a location file. ILImportFiles writes
        /// both files to the page and then deletes them.
        /// </summary>
        public delegate void OcrImageHandler(string language,
                                            bool decolumnize,
                                            bool autoOrient,
                                            int orientation,
                                            int optimization,
                                            string image,
                                            out string text,
                                            out string location);
        public event OcrImageHandler HandleOcr;

        /// <summary>
        /// When attached, supplies the counter for each autoname marker instead of the context's
        /// own counter.
        /// </summary>
        public delegate long RetrieveCounterHandler();
        public event RetrieveCounterHandler RetrieveCounter;
        #endregion

        #region Properties
        /// <summary>
        /// Path of the repository folder that is the bottom of the folder stack and the destination
        /// of briefcase imports.
        /// </summary>
        public string RootPath { get; set; }
        public string VolumeName { get; set; }
        /// <summary>
        /// When true, string field values longer than the field's length are cut to that length
        /// instead of being passed through whole.
        /// </summary>
        public bool TruncateLongValues { get; set; }
        /// <summary>
        /// Turns on the %(Count) substitution in ProcessName for new document names, new folder
        /// names and field values.
        /// </summary>
        public bool AutonameParseName { get; set; }
        public long AutonameCounter { get; set; }
        public int AutonameCounterLength { get; set; }
        public Session Session { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults: the counter starts at 1, there is no zero padding and autoname substitution is
        /// off.
        /// </summary>
        public ListImporter(Session session)
        {
            this.Session = session;
            this.AutonameCounter = 1;
            this.AutonameCounterLength = -1;
            this.AutonameParseName = false;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Runs both passes over the reader's content. Structural errors are therefore reported
        /// before the repository is touched, and the import pass works from the buffered lines
        /// rather than the reader.
        /// </summary>
        public void ImportListFile(TextReader reader, string workingDir)
        {
            // Called outside the try below, so its exceptions are not wrapped with the current
            // line. Its own format errors already name the line.
            List<string> lines = this.ILValidateListFile(reader, workingDir);

            var parseState = ListImportParseState.ReadHeader;
            var context = new ListImporterContext();
            context.CounterValue = this.AutonameCounter;
            context.CounterValueLength = this.AutonameCounterLength;
            context.WorkingDirectory = workingDir;
            context.CurrentVolume = this.VolumeName;

            // The root folder must be pushed before any command runs, since every document and
            // FOLDERS lookup peeks at the top of the stack.
            context.FolderLevelDown(Folder.GetFolderInfo(this.RootPath, Session));


            // Declared outside the try so that the catch can name the line that was being
            // processed when the failure happened.
            string currentLine = "";
            try
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    currentLine = lines[i];
                    // No state checks are made here; the validation pass has already enforced the
                    // order, so only the state transitions are repeated.
                    switch (this.ILInterpret(currentLine, parseState))
                    {
                        case ListImporterCommand.Start:
                            parseState = ListImportParseState.ReadCommand;
                            break;

                        case ListImporterCommand.DocName:
                            this.ILChangeDocName(context, currentLine);
                            break;

                        case ListImporterCommand.Electronic:
                            string electFile;
                            string fileExt;
                            string mimeType;
                            // ILGetElectArguments must run first, because it sets the document
                            // name that ILNewDocument uses.
                            this.ILGetElectArguments(context, currentLine, out electFile, out fileExt, out mimeType);
                            // Each ELECTRONIC line becomes its own document, which is created,
                            // filled and released within this one case.
                            this.ILNewDocument(context);
                            this.ILImportElectFile(context, electFile, mimeType, fileExt);
                            this.ILCloseDocument(context);
                            break;

                        case ListImporterCommand.Template:
                            parseState = ListImportParseState.ReadTemplate;
                            break;

                        case ListImporterCommand.EndTemplate:
                            parseState = ListImportParseState.ReadCommand;
                            break;

                        case ListImporterCommand.Folders:
                            this.ILFolders(context, currentLine);
                            break;

                        case ListImporterCommand.StartList:
                            // The document is created here, from the current name, volume,
                            // duplicate option and template values. The following lines are its
                            // pages until ENDLIST.
                            this.ILNewDocument(context);
                            parseState = ListImportParseState.ReadFile;
                            break;

                        case ListImporterCommand.EndList:
                            this.ILCloseDocument(context);
                            context.CurrentDocument = null;
                            parseState = ListImportParseState.ReadCommand;
                            break;

                        case ListImporterCommand.Briefcase:
                            string briefcasePath;
                            // The briefcase path is used exactly as written; it is not resolved
                            // against the working directory.
                            this.ILGetBriefcase(context, currentLine, out briefcasePath);
                            this.ILBriefcase(context, briefcasePath);
                            break;

                        case ListImporterCommand.VolumeName:
                            this.ILChangeVolume(context, currentLine);
                            break;

                        case ListImporterCommand.DuplicateOption:
                            this.ILChangeOverwriteOption(context, currentLine);
                            break;

                        case ListImporterCommand.OcrOption:
                            this.ILChangeOcrOption(context, currentLine);
                            break;

                        case ListImporterCommand.Comment:
                            break;

                        default:
                            if (parseState == ListImportParseState.ReadFile)
                            {
                                string imagePath;
                                string textPath;
                                string locatePath;
                                PageRotation rotation;
                                // Page lines reach this branch only while the state is ReadFile,
                                // so CurrentDocument is the one opened by STARTLIST.
                                this.ILGetPageArgument(context, currentLine, out imagePath, out textPath, out locatePath, out rotation);
                                try
                                {
                                    this.ILImportFiles(context, imagePath, textPath, locatePath, rotation);
                                }
                                catch (Imaging.ObnevioImagingException imagingEx)
                                {
                                    if (imagingEx.HResult == invalidCode && HandleCorruptedImage != null)
                                    {
                                        HandleCorruptedImage(imagePath, imagingEx);
                                    } else
                                    {
                                        throw imagingEx;
                                    }
                                }
                            }
                            else if (parseState == ListImportParseState.ReadTemplate)
                            {
                                // The first data line after STARTFIELDS is the template name;
                                // every later one is a field value.
                                this.ILReadTemplate(context, currentLine);
                                parseState = ListImportParseState.ReadField;
                            }
                            else if (parseState == ListImportParseState.ReadField)
                            {
                                this.ILReadField(context, currentLine);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw this.NewListImporterException(currentLine, ex);
            }
            finally
            {
                // Releases any document still open, whether the run ended normally or failed
                // partway through a list.
                this.ILCloseDocument(context);
                context.CurrentDocument = null;
            }
        }

        public void ImportListFile(string listFile)
        {
            using (Stream fileStream = LongFile.OpenRead(listFile))
            {
                // Uses the system default encoding unless a byte order mark says otherwise, with a
                // 16 KB buffer. The reader leaves the stream open, so the outer using closes the
                // file.
                using (TextReader reader = new StreamReader(fileStream, Encoding.Default, true, 1024 * 16, true))
                {
                    // The list file's own directory becomes the base for relative paths inside the
                    // list.
                    this.ImportListFile(reader, LongPath.GetDirectoryName(listFile));
                }
            }
        }
        #endregion

        #region Interpret File Methods
        /// <summary>
        /// First pass. It throws NewIllegalFormatException when a command appears in the wrong
        /// state and records each referenced path. Document, folder and volume commands are only
        /// parsed here, never executed, so the repository is not touched.
        /// </summary>
        private List<string> ILValidateListFile(TextReader reader, string workingDir)
        {
            List<string> result = new List<string>();
            List<string> allReferencedFiles = new List<string>();

            var parseState = ListImportParseState.ReadHeader;
            ListImporterContext context = new ListImporterContext();
            context.CounterValue = this.AutonameCounter;
            context.CounterValueLength = this.AutonameCounterLength;
            context.WorkingDirectory = workingDir;

            for (string line; (line = reader.ReadLine()) != null;)
            {
                switch (this.ILInterpret(line, parseState))
                {
                    case ListImporterCommand.Start:
                        // The header is accepted only once, as the first command. Non-command
                        // lines before it fall into the default case and are ignored.
                        if (parseState != ListImportParseState.ReadHeader)
                        {
                            throw this.NewIllegalFormatException(line);
                        }
                        parseState = ListImportParseState.ReadCommand;
                        break;

                    case ListImporterCommand.DocName:
                        if (parseState != ListImportParseState.ReadCommand)
                        {
                            throw this.NewIllegalFormatException(line);
                        }
                        this.ILChangeDocName(context, line);
                        break;

                    case ListImporterCommand.Electronic:
                        if (parseState != ListImportParseState.ReadCommand)
                        {
                            throw this.NewIllegalFormatException(line);
                        }
                        string electFile;
                        string fileExt;
                        string mimeType;
                        this.ILGetElectArguments(context, line, out electFile, out fileExt, out mimeType);
                        // Checked after ILGetElectArguments has fallen back to the file name, so
                        // this fails only when that fallback is empty too.
                        if (string.IsNullOrEmpty(context.CurrentLFDocumentName))
                        {
                            throw this.NewIllegalFormatException(line);
                        }
                        allReferencedFiles.Add(electFile);
                        break;

                    case ListImporterCommand.Template:
                        if (parseState != ListImportParseState.ReadCommand)
                        {
                            throw this.NewIllegalFormatException(line);
                        }
                        parseState = ListImportParseState.ReadTemplate;
                        break;

                    case ListImporterCommand.EndTemplate:
                        if (parseState != ListImportParseState.ReadField && parseState != ListImportParseState.ReadTemplate)
                        {
                            throw this.NewIllegalFormatException(line);
                        }
                        parseState = ListImportParseState.ReadCommand;
                        break;

                    // Only the state is checked. The folder is not entered here, because this
                    // context has no folder stack.
                    case ListImporterCommand.Folders:
                        if (parseState != ListImportParseState.ReadCommand)
                        {
                            throw this.NewIllegalFormatException(line);
                        }
                        break;

                    case ListImporterCommand.StartList:
                        if (parseState != ListImportParseState.ReadCommand)
                        {
                            throw this.NewIllegalFormatException(line);
                        }
                        // A list needs a name from an earlier DOCUMENT or ELECTRONIC line. That
                        // name persists, so later lists may reuse it without another DOCUMENT
                        // line.
                        if (string.IsNullOrEmpty(context.CurrentLFDocumentName))
                        {
                            throw this.NewIllegalFormatException(line);
                        }
                        parseState = ListImportParseState.ReadFile;
                        break;

                    // ENDLIST is accepted in any state and always returns to ReadCommand.
                    case ListImporterCommand.EndList:
                        parseState = ListImportParseState.ReadCommand;
                        break;

                    case ListImporterCommand.Briefcase:
                        string briefcasePath;
                        this.ILGetBriefcase(context, line, out briefcasePath);
                        allReferencedFiles.Add(briefcasePath);
                        break;

                    case ListImporterCommand.VolumeName:
                        this.ILChangeVolume(context, line);
                        break;

                    case ListImporterCommand.DuplicateOption:
                        this.ILChangeOverwriteOption(context, line);
                        break;

                    case ListImporterCommand.OcrOption:
                        this.ILChangeOcrOption(context, line);
                        break;

                    default:
                        if (parseState == ListImportParseState.ReadFile)
                        {
                            string imagePath;
                            string textPath;
                            string locatePath;
                            PageRotation rotation;
                            this.ILGetPageArgument(context, line, out imagePath, out textPath, out locatePath, out rotation);
                            // Only the non-empty paths from each page line are recorded, already
                            // resolved against the working directory.
                            if (!string.IsNullOrEmpty(imagePath))
                            {
                                allReferencedFiles.Add(imagePath);
                            }
                            if (!string.IsNullOrEmpty(textPath))
                            {
                                allReferencedFiles.Add(textPath);
                            }

                            if (!string.IsNullOrEmpty(locatePath))
                            {
                                allReferencedFiles.Add(locatePath);
                            }
                        }
                        else if (parseState == ListImportParseState.ReadTemplate)
                        {
                            // Template and field lines are tracked here as well, so that field
                            // values are not mistaken for commands in later lines.
                            this.ILReadTemplate(context, line);
                            parseState = ListImportParseState.ReadField;
                        }
                        else if (parseState == ListImportParseState.ReadField)
                        {
                            this.ILReadField(context, line);
                        }
                        break;
                }
                // Every line is kept, including the header and comments, so the import pass sees
                // exactly the same sequence.
                result.Add(line);
            }
            // Raised only after the whole list has passed validation.
            if (this.HandleAllReferencedFiles != null)
            {
                this.HandleAllReferencedFiles(allReferencedFiles);
            }
            return result;
        }

        /// <summary>
        /// Maps one line to a command. Inside a template block, only a comment or ENDFIELDS is
        /// recognised, so a field value such as "DOCUMENT..." stays data. Elsewhere the exact-match
        /// keywords are tested first and the prefix keywords after them. A leading space therefore
        /// stops a prefix keyword from matching: "  DOCUMENT(x)" yields NoCommand.
        /// </summary>
        private ListImporterCommand ILInterpret(string input, ListImportParseState currentParseState)
        {
            if (currentParseState == ListImportParseState.ReadField ||
                currentParseState == ListImportParseState.ReadTemplate)
            {
                // Prefix test on the raw line, so a comment inside a field block must start at the
                // first character or it becomes a field value.
                if (string.Compare(input, 0, ListImporter.IMPLIST_COMMENT, 0, ListImporter.IMPLIST_COMMENT.Length) == 0)
                {
                    return ListImporterCommand.Comment;
                }
                else if (string.Compare(input.Trim(), ListImporter.IMPLIST_ENDTEMPLATE) == 0)
                {
                    return ListImporterCommand.EndTemplate;
                }
                return ListImporterCommand.NoCommand;
            }

            if (string.Compare(input.Trim(), ListImporter.IMPLIST_STARTTEMPLATE) == 0)
            {
                return ListImporterCommand.Template;
            }
            else if (string.Compare(input.Trim(), ListImporter.IMPLIST_ENDTEMPLATE) == 0)
            {
                return ListImporterCommand.EndTemplate;
            }
            else if (string.Compare(input.Trim(), ListImporter.IMPLIST_STARTLIST) == 0)
            {
                return ListImporterCommand.StartList;
            }
            else if (string.Compare(input.Trim(), ListImporter.IMPLIST_ENDLIST) == 0)
            {
                return ListImporterCommand.EndList;
            }
            else if (string.Compare(input, 0, ListImporter.IMPLIST_DOCNAME, 0, ListImporter.IMPLIST_DOCNAME.Length) == 0)
            {
                return ListImporterCommand.DocName;
            }
            else if (string.Compare(input, 0, ListImporter.IMPLIST_ELECTRONIC, 0, ListImporter.IMPLIST_ELECTRONIC.Length) == 0)
            {
                return ListImporterCommand.Electronic;
            }
            else if (string.Compare(input, 0, ListImporter.IMPLIST_FOLDERS, 0, ListImporter.IMPLIST_FOLDERS.Length) == 0)
            {
                return ListImporterCommand.Folders;
            }
            else if (string.Compare(input, 0, ListImporter.IMPLIST_VOLUMENAME, 0, ListImporter.IMPLIST_VOLUMENAME.Length) == 0)
            {
                return ListImporterCommand.VolumeName;
            }
            else if (string.Compare(input, 0, ListImporter.IMPLIST_OVERWRITEDUPLICATE, 0, ListImporter.IMPLIST_OVERWRITEDUPLICATE.Length) == 0)
            {
                return ListImporterCommand.DuplicateOption;
            }
            else if (string.Compare(input, 0, ListImporter.IMPLIST_BRIEFCASE, 0, ListImporter.IMPLIST_BRIEFCASE.Length) == 0)
            {
                return ListImporterCommand.Briefcase;
            }
            else if (string.Compare(input, 0, ListImporter.IMPLIST_COMMENT, 0, ListImporter.IMPLIST_COMMENT.Length) == 0)
            {
                return ListImporterCommand.Comment;
            }
            else if (string.Compare(input.Trim(), ListImporter.IMPLIST_START) == 0)
            {
                return ListImporterCommand.Start;
            }
            else if (string.Compare(input, 0, ListImporter.IMPLIST_OCROPTION, 0, ListImporter.IMPLIST_OCROPTION.Length) == 0)
            {
                return ListImporterCommand.OcrOption;
            }
            return ListImporterCommand.NoCommand;
        }

        #region Set List Parser Attributes
        /// <summary>
        /// "VOLUME(Vol2)" makes Vol2 the volume for documents created afterwards. "VOLUME()" yields
        /// an empty string, which leaves the current volume unchanged.
        /// </summary>
        private void ILChangeVolume(ListImporterContext context, string input)
        {
            string str = StripParenttheses(input);
            if (!string.IsNullOrEmpty(str))
            {
                context.CurrentVolume = str;
            }
        }

        private void ILChangeOverwriteOption(ListImporterContext context, string input)
        {
            string str = StripParenttheses(input);
            // Only an argument of exactly "1" enables overwrite. Any other text, including " 1",
            // switches back to creating new documents.
            context.CurrentDuplicateOption = str == "1" ? DuplicateOption.Overwrite : DuplicateOption.NewFile;
        }

        /// <summary>
        /// Reads OCROPTION(language, optimization, orientation, autoOrient) and turns OCR on. For
        /// example "OCROPTION(GERMAN,3,0,1)" sets language GERMAN, Accurate mode, raw optimization
        /// 3, orientation 0 and auto orient on. Empty parentheses return early and change nothing,
        /// so OCR cannot be switched off again within a run.
        /// </summary>
        private void ILChangeOcrOption(ListImporterContext context, string input)
        {
            string str = StripParenttheses(input);
            if (str != null)
            {
                str = str.Trim();
            }

            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            context.OCR = true;
            int pos = 0;
            // Tokenize moves pos past each comma and sets it to -1 after the last value. Missing
            // trailing values then come back as empty strings and take the defaults below.
            string word = Tokenize(str, ",", ref pos);
            context.OcrLanguage = word.Trim();
            string strOptimization = Tokenize(str, ",", ref pos);
            int optimization = 2;
            // TryParse overwrites the initial 2 with 0 when the text does not parse. Numbers other
            // than 1 to 3 parse but leave the previous OptimizationMode in place, while the raw
            // value is still stored.
            if (int.TryParse(strOptimization, out optimization))
            {
                if (optimization == 1)
                {
                    context.OptimizationMode = OcrOptimizationMode.Fast;
                }
                else if (optimization == 2)
                {
                    context.OptimizationMode = OcrOptimizationMode.None;
                }
                else if (optimization == 3)
                {
                    context.OptimizationMode = OcrOptimizationMode.Accurate;
                }
            }
            else
            {
                context.OptimizationMode = OcrOptimizationMode.None;
            }
            context.OptimizationModeInt = optimization;


            int orientation;
            if (int.TryParse(Tokenize(str, ",", ref pos), out orientation))
            {
                context.Orientation = orientation;
            }
            else
            {
                context.Orientation = 0;
            }

            int autoOrient;
            // A missing or non-numeric value turns auto orient on, while a number turns it on only
            // when it is 1.
            if (int.TryParse(Tokenize(str, ",", ref pos), out autoOrient))
            {
                context.AutoOrient = (autoOrient == 1 ? true : false);
            }
            else
            {
                context.AutoOrient = true;
            }
        }
        #endregion

        #region Document Methods
        private void ILCloseDocument(ListImporterContext context)
        {
            // Disposes the open document through the context setter without saving it. Saves
            // happen in ILImportElectFile and ProcessFieldsData.
            context.CurrentDocument = null;
        }

        private void ILImportElectFile(ListImporterContext context, string electFile, string mimeType, string extension)
        {
            // The test is on the end of the extension text, so both ".pdf" and "pdf" match, in any
            // letter case.
            if (extension.EndsWith("pdf", StringComparison.InvariantCultureIgnoreCase) && this.HandleReferencedPDF != null)
            {
                bool cancel = false;
                this.HandleReferencedPDF(electFile, context.CurrentDocument, ref cancel);
                // When the handler cancels, the document created for this line stays as it is,
                // without the file contents and without an extension.
                if (cancel)
                {
                    return;
                }
            }

            DocumentImporter importer = new DocumentImporter();
            importer.Document = context.CurrentDocument;
            importer.CharactersPerLine = int.MaxValue;
            importer.ImportEdoc(mimeType, electFile);

            // The extension is set after the contents are imported, and a single Save stores both.
            context.CurrentDocument.Extension = extension;
            context.CurrentDocument.Save();
        }

        /// <summary>
        /// Parses ELECTRONIC(file, name, extension, mime type), where every part after the file is
        /// optional. For "C:\a\report.pdf" the name becomes "report", the extension ".pdf", and the
        /// mime type is looked up in the registry. For "\"a.doc\",\"Memo\",doc" the file is a.doc
        /// resolved against the working directory, the name is Memo, the extension doc, and the
        /// mime type comes from GetMimeType(".doc").
        /// </summary>
        private void ILGetElectArguments(ListImporterContext context, string input, out string electFile, out string fileExt, out string mimeType)
        {
            string str = StripParenttheses(input);
            int pos;
            electFile = fileExt = mimeType = null;
            // Cleared so that each ELECTRONIC line names its own document. The name left behind is
            // this file's document name.
            context.CurrentLFDocumentName = null;

            if (string.IsNullOrEmpty(str))
            {
                throw this.NewIllegalFormatException(input);
            }

            pos = 0;
            electFile = this.ParseQuotedString(str, ref pos);
            electFile = electFile.Trim();
            electFile = this.GetFullPath(context.WorkingDirectory, electFile);

            // A position of -1 means the argument text has been used up, so every later part falls
            // back to its default.
            if (pos != -1)
            {
                // Skips spaces after the comma, because ParseQuotedString only recognises a quote
                // at the exact current position.
                while (pos < str.Length && str[pos] == ' ')
                {
                    pos++;
                }

                context.CurrentLFDocumentName = this.ParseQuotedString(str, ref pos);
            }
            if (string.IsNullOrEmpty(context.CurrentLFDocumentName))
            {

                context.CurrentLFDocumentName = LongPath.GetFileNameWithoutExtension(electFile);
            }
            context.CurrentLFDocumentName = context.CurrentLFDocumentName.Trim();

            if (pos != -1)
            {
                // The extension and the mime type end at either a comma or a closing parenthesis.
                fileExt = this.Tokenize(str, ",)", ref pos);
            }
            if (string.IsNullOrEmpty(fileExt))
            {
                fileExt = LongPath.GetExtension(electFile);
            }
            fileExt = fileExt.Trim();

            if (pos != -1)
            {
                mimeType = this.Tokenize(str, ",)", ref pos);
            }
            if (string.IsNullOrEmpty(mimeType))
            {
                mimeType = this.GetMimeType(fileExt);
            }

            mimeType = mimeType.Trim();
        }
        #endregion

        #region Folder Methods
        /// <summary>
        /// Changes the current active folder.
        /// </summary>
        /// <param name="context">Current import context.</param>
        /// <param name="input">Line containing folder names.</param>
        private void ILFolders(ListImporterContext context, string input)
        {
            // Empty parentheses step back up one level. Any other text is used as a single entry
            // name in the current folder, which is entered or created.
            string str = StripParenttheses(input);
            if (string.IsNullOrEmpty(str))
            {
                this.FolderLevelUp(context);
            }
            else
            {
                this.FolderLevelDown(context, str);
            }
        }
        #endregion

        #region Briefcase Methods
        private void ILGetBriefcase(ListImporterContext context, string input, out string briefcasePath)
        {
            briefcasePath = StripParenttheses(input);
            int pos = 0;
            // The path may be quoted. It is not passed through GetFullPath.
            briefcasePath = this.ParseQuotedString(briefcasePath, ref pos);
        }

        /// <summary>
        /// Streams a briefcase file into the root folder, ignoring the current FOLDERS position.
        /// The importer drives the exchange: each answer to its Write, Seek, Tell, MatchTemplates
        /// or Wait request returns the next request, until Done or an unrecognised type ends the
        /// loop.
        /// </summary>
        private void ILBriefcase(ListImporterContext context, string briefcasePath)
        {
            // When VOLUME names a volume, the importer is built with it; otherwise it uses its
            // default constructor and receives the destination folder afterwards.
            FolderInfo rootFolder = Folder.GetFolderInfo(this.RootPath, this.Session);

            using (var briefcaseStream = LongFile.OpenRead(briefcasePath))
            {
                VolumeInfo volume = this.GetImportVolume(context);
                BriefcaseImporter importer;
                if (volume != null)
                {
                    importer = new BriefcaseImporter(rootFolder, volume, this.Session);
                }
                else
                {
                    importer = new BriefcaseImporter(this.Session);
                    importer.DestinationFolder = rootFolder;
                }

                using (importer)
                {
                    BriefcaseRequest request = importer.Import();
                    bool finished = false;

                    while (!finished && request.RequestType != BriefcaseRequestType.Done)
                    {
                        switch (request.RequestType)
                        {
                            case BriefcaseRequestType.Write:
                                int dataRequested = request.DataRequested;
                                int dataToWrite;
                                // Sends at most what remains in the file. For example, 4096 bytes
                                // requested with 1000 left reads and sends 1000, and at the end of
                                // the file an empty block is sent.
                                long remainingBytes = briefcaseStream.Length - briefcaseStream.Position;
                                if (remainingBytes > 0)
                                {
                                    dataToWrite = (int)Math.Min(dataRequested, remainingBytes);
                                }
                                else
                                {
                                    dataToWrite = 0;
                                }
                                byte[] data = new byte[dataToWrite];
                                // A short read for a known remaining length is treated as an I/O
                                // failure rather than being sent as partial data.
                                if (dataToWrite > 0 && briefcaseStream.Read(data, 0, dataToWrite) != dataToWrite)
                                {
                                    throw new IOException();
                                }
                                request = importer.WriteData(data, dataToWrite);
                                break;

                            case BriefcaseRequestType.Seek:
                                switch (request.SeekOrigin)
                                {
                                    case SeekOrigin.Begin:
                                        briefcaseStream.Seek(request.SeekOffset, SeekOrigin.Begin);
                                        break;
                                    case SeekOrigin.Current:
                                        briefcaseStream.Seek(request.SeekOffset, SeekOrigin.Current);
                                        break;
                                    case SeekOrigin.End:
                                        briefcaseStream.Seek(request.SeekOffset, SeekOrigin.End);
                                        break;
                                }
                                request = importer.FinishedSeek();
                                break;

                            case BriefcaseRequestType.Tell:
                                // Reports the file stream's current position back to the importer.
                                request = importer.TellPosition(briefcaseStream.Position);
                                break;

                            case BriefcaseRequestType.MatchTemplates:
                                TemplateMatchingRule[] rules = request.MatchTemplates;
                                request = importer.FinishedMatchingTemplates();
                                break;

                            case BriefcaseRequestType.Wait:
                                request = importer.FinishedWait();
                                break;

                            default:
                                finished = true;
                                break;
                        }
                    }
                }
            }
        }
        #endregion

        #region Import Methods
        /// <summary>
        /// DOCUMENT(name) sets the name for the next STARTLIST. Empty parentheses are a format
        /// error in both passes.
        /// </summary>
        private void ILChangeDocName(ListImporterContext context, string input)
        {
            string docName = StripParenttheses(input);
            if (string.IsNullOrEmpty(docName))
            {
                throw this.NewIllegalFormatException(input);
            }
            context.CurrentLFDocumentName = docName;
        }

        /// <summary>
        /// Opens the document that the following page or electronic imports write into, then
        /// applies the pending template values. In overwrite mode an existing document of the same
        /// name in the current folder is reused and appended to. Otherwise a new one is created,
        /// and the repository may rename it to avoid a clash.
        /// </summary>
        private void ILNewDocument(ListImporterContext context)
        {
            VolumeInfo volume = this.GetImportVolume(context);

            bool createNew = true;
            if ((context.CurrentDuplicateOption & DuplicateOption.Overwrite) == DuplicateOption.Overwrite)
            {
                // The existing document is looked up by its raw name, before any autoname
                // substitution. A document that is already open is kept.
                if (context.CurrentDocument == null)
                {
                    FolderInfo parentFolder = context.GetCurrentLFFolder();
                    context.CurrentDocument = (DocumentInfo)this.FindEntryInFolder(parentFolder, context.CurrentLFDocumentName, EntryType.Document);
                }

                if (context.CurrentDocument != null)
                {
                    // Set after the assignment above, because the CurrentDocument setter resets
                    // PageNumber to 0. For a reused document with 5 pages, the next page is
                    // inserted as page 6.
                    context.PageNumber = context.CurrentDocument.PageCount;
                    context.CurrentDocument.LockWithCheck(LockType.Write);
                    createNew = false;
                }
            }

            if (createNew)
            {
                DocumentInfo doc = null;
                try
                {
                    String processedName;
                    // Autoname substitution applies only when a new document is created. Each
                    // %(Count) marker in the name consumes one counter value.
                    if (this.ProcessName(context, context.CurrentLFDocumentName, out processedName))
                    {
                        context.CurrentLFDocumentName = processedName;
                    }

                    FolderInfo parentFolder = context.GetCurrentLFFolder();
                    doc = new DocumentInfo(parentFolder.Session);
                    if (volume != null)
                    {
                        doc.Create(parentFolder, context.CurrentLFDocumentName, volume.Name, EntryNameOption.RenameIfExists);
                    }
                    else
                    {
                        doc.Create(parentFolder, context.CurrentLFDocumentName, EntryNameOption.RenameIfExists);
                    }
                    // RenameIfExists may change the name, so the actual name is stored back for
                    // later use.
                    context.CurrentLFDocumentName = doc.Name;
                    context.CurrentDocument = doc;
                }
                catch (Exception)
                {
                    // The new document is not yet owned by the context, so it must be disposed
                    // here if creation fails.
                    if (doc != null)
                    {
                        doc.Dispose();
                        doc = null;
                    }
                    throw;
                }
            }
            // Runs for reused documents too. The template and values persist across documents
            // until the next STARTFIELDS block replaces them.
            this.ProcessFieldsData(context);
        }
        #endregion

        #region Page Methods
        /// <summary>
        /// Parses a page line: image, text, rotation, location. With working directory C:\in,
        /// "page1.tif,page1.txt,2,page1.loc" gives C:\in\page1.tif, C:\in\page1.txt, Rotate90 and
        /// C:\in\page1.loc. An empty field such as the text in "a.tif,,0" consumes only its comma
        /// and yields "". Rotation codes 1, 2 and 3 map to 270, 90 and 180; anything else means no
        /// rotation.
        /// </summary>
        private void ILGetPageArgument(ListImporterContext context, string input, out string imagePath, out string textPath, out string locationPath, out PageRotation rotation)
        {
            imagePath = textPath = locationPath = "";
            rotation = PageRotation.None;
            int pos = 0;

            // ParseQuotedString reads the first character directly, so a blank page line throws,
            // and the importer reports that line.
            imagePath = this.ParseQuotedString(input, ref pos, ",");
            if (!string.IsNullOrEmpty(imagePath))
            {
                imagePath = this.GetFullPath(context.WorkingDirectory, imagePath);
            }
            if (pos != -1)
            {
                textPath = this.ParseQuotedString(input, ref pos, ",");
                if (!string.IsNullOrEmpty(textPath))
                {
                    textPath = this.GetFullPath(context.WorkingDirectory, textPath);
                }
            }
            int intRotate;
            if (pos != -1 && int.TryParse(this.ParseQuotedString(input, ref pos), out intRotate))
            {
                switch (intRotate)
                {
                    case 1:
                        rotation = PageRotation.Rotate270;
                        break;
                    case 2:
                        rotation = PageRotation.Rotate90;
                        break;
                    case 3:
                        rotation = PageRotation.Rotate180;
                        break;
                }
            }
            if (pos != -1)
            {
                // The last field is read up to the end of the line when no further comma follows.
                locationPath = this.ParseQuotedString(input, ref pos, ",");
                if (!string.IsNullOrEmpty(locationPath))
                {
                    locationPath = this.GetFullPath(context.WorkingDirectory, locationPath);
                }
            }
        }

        /// <summary>
        /// Adds one page line's content starting at page PageNumber + 1. The image frames are
        /// inserted first. Then either the built-in OCR engine, the HandleOcr handler, or the given
        /// text and location files supply the text. Finally PageNumber advances past the pages
        /// written.
        /// </summary>
        private void ILImportFiles(
            ListImporterContext context,
            string imagePath,
            string textPath,
            string locationPath,
            PageRotation rotation
            )
        {
            int nDocImportedPages = 0;
            int nPdfImportedPages = 0;
            if (!string.IsNullOrEmpty(imagePath))
            {
                nDocImportedPages = this.ImportImageFile(context.CurrentDocument, context.PageNumber, imagePath, context.OCR);
            }

            // The built-in engine is used only when no HandleOcr handler is attached, and it runs
            // over the pages just inserted. With PageNumber 3 and two frames, the page set is 4
            // and 5. Text and location paths from the list are not used in this branch.
            if (context.OCR && nDocImportedPages > 0 && this.HandleOcr == null)
            {
                using (var ocr = OcrEngine.LoadEngine())
                {
                    ocr.AutoOrient = context.AutoOrient;
                    ocr.OptimizationMode = context.OptimizationMode;
                    ocr.Language = context.OcrLanguage;
                    PageSet pageSet = new PageSet();

                    for (int p = 0; p < nDocImportedPages; p++)
                    {
                        pageSet.AddPage(context.PageNumber + p + 1);
                    }

                    ocr.Run(context.CurrentDocument, pageSet);
                }
            }
            else
            {
                bool bDeleteTemporaryFile = false;
                if (nDocImportedPages > 0 && context.OCR && this.HandleOcr != null)
                {
                    // The handler's outputs replace the text and location paths from the list, and
                    // are marked as temporary so they are deleted after use.
                    this.HandleOcr(context.OcrLanguage,
                            true,
                            context.AutoOrient,
                            context.Orientation,
                            context.OptimizationModeInt,
                            imagePath,
                            out textPath,
                            out locationPath);
                    bDeleteTemporaryFile = true;
                }

                // When both files exist they describe page PageNumber + 1. That page is reused if
                // the image import just created it, and inserted otherwise. Its text and word
                // locations are cleared before being rewritten.
                if (!string.IsNullOrEmpty(textPath) && !string.IsNullOrEmpty(locationPath))
                {
                    PageInfo page = null;
                    if (context.CurrentDocument.PageCount > context.PageNumber)
                    {
                        page = context.CurrentDocument.GetPageInfo(context.PageNumber + 1);
                    }
                    else
                    {
                        page = context.CurrentDocument.InsertPage(context.PageNumber + 1);
                    }
                    page.ClearPagePart(PagePart.Text);
                    page.ClearPagePart(PagePart.WordLocation);

                    using (var wordPart = page.WriteTextPagePart())
                    {
                        using (var reader = LongFile.OpenText(textPath))
                        {
                            // Copies the text in 16 KB chunks into the page's text part.
                            char[] buffer = new char[1024 * 16];
                            while (!reader.EndOfStream)
                            {
                                int read = reader.Read(buffer, 0, buffer.Length);
                                if (read > 0)
                                {
                                    wordPart.Write(buffer, 0, read);
                                }
                            }
                        }
                    }
                    using (var stream = LongFile.OpenRead(locationPath))
                    {
                        try
                        {
                            long length = stream.Length;
                            using (var locationWriter = page.WriteLocationsPagePart((int)length))
                            {
                                byte[] data = new byte[8];
                                // Each 8-byte record holds four little-endian 16-bit values, x1,
                                // y1, x2 and y2. For example, the bytes 0x2C 0x01 give 44 + 1 *
                                // 256 = 300.
                                for (long i = 0; i < length; i += 8)
                                {
                                    stream.Read(data, 0, 8);
                                    int x1 = (int)data[0] + (int)data[1] * 256;
                                    int y1 = (int)data[2] + (int)data[3] * 256;
                                    int x2 = (int)data[4] + (int)data[5] * 256;
                                    int y2 = (int)data[6] + (int)data[7] * 256;
                                    LfRectangle rect = new LfRectangle(x1, y1, x2, y2);
                                    locationWriter.Write(rect);
                                }
                            }
                        }
                        catch (EndOfStreamException)
                        {
                        }
                    }
                    // The text and locations written this way count as one page.
                    nPdfImportedPages = 1;

                    if (bDeleteTemporaryFile)
                    {
                        this.DeleteTempFile(textPath);
                        this.DeleteTempFile(locationPath);
                    }
                }
                else if (!string.IsNullOrEmpty(textPath))
                {
                    // A text file without a location file goes through DocumentImporter, which
                    // writes over pages from PageNumber + 1 and returns the number of pages the
                    // text occupied.
                    DocumentImporter importer = new DocumentImporter();
                    importer.Document = context.CurrentDocument;
                    importer.CharactersPerLine = int.MaxValue;
                    importer.PagePosition = context.PageNumber + 1;
                    importer.OverwritePages = true;
                    nPdfImportedPages = importer.ImportText(textPath);
                }
            }

            // Image pages and text pages cover the same positions, so the larger count is added.
            // Three frames with one page of text advance PageNumber by 3.
            context.PageNumber += Math.Max(nDocImportedPages, nPdfImportedPages);
        }
        #endregion

        #region Field Data Methods
        private void ILReadTemplate(ListImporterContext context, string input)
        {
            // The raw line, untrimmed, is taken as the template name.
            context.CurrentTemplate = input;
            context.CurrentFieldValue.Clear();
        }

        private void ILReadField(ListImporterContext context, string input)
        {
            // Each value is stored verbatim, and its position decides which template field
            // receives it.
            context.CurrentFieldValue.Add(input);
        }
        #endregion
        #endregion

        #region Exceptions
        private ListImporterException NewIllegalFormatException(string line)
        {
            // The message quotes the rejected line, and no inner exception is attached.
            return new ListImporterException(string.Format("Illegal list format at '{0}'", line), null);
        }

        /// <summary>
        /// Joins the messages of the whole exception chain with CRLF and appends the line being
        /// processed. An outer message "A" with inner "B" gives "A\r\nB when processing
        /// &lt;line&gt;". The original exception is kept as the inner exception.
        /// </summary>
        private ListImporterException NewListImporterException(string line, Exception innerException)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(innerException.Message);
            for (Exception interEx = innerException.InnerException; interEx != null; interEx = interEx.InnerException)
            {
                sb.Append("\r\n");
                sb.Append(interEx.Message);
            }

            return new ListImporterException(String.Format("{0} when processing {1}", sb.ToString(), line), innerException);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Applies the collected values to the current document by field position and saves it.
        /// Fields with no value get their default when one exists. An empty value clears the field.
        /// Values beyond the template's field count are ignored. Each non-empty value passes
        /// through autoname substitution before it is converted.
        /// </summary>
        private void ProcessFieldsData(ListImporterContext context)
        {
            // Without a STARTFIELDS block, documents are created with no template and no save
            // here.
            if (String.IsNullOrEmpty(context.CurrentTemplate))
            {
                return;
            }

            // Set fields
            FieldValueCollection fields = new FieldValueCollection();
            TemplateInfo template = global::Obnevio.RepositoryAccess.Template.GetInfo(context.CurrentTemplate, this.Session);
            FieldInfo[] fieldDef = template.Fields;
            for (int i = 0; i < fieldDef.Length; i++)
            {
                FieldInfo field = fieldDef[i];
                field.Refresh(false);
                if (i >= context.CurrentFieldValue.Count)
                {
                    if (field.DefaultValue != null)
                    {
                        fields.Add(field.Name, field.DefaultValue);
                    }
                }
                else
                {
                    string fieldValue = context.CurrentFieldValue[i];
                    if (string.IsNullOrEmpty(fieldValue))
                    {
                        fields.Add(field.Name, null);
                        continue;
                    }
                    else
                    {
                        String processedValue;
                        this.ProcessName(context, fieldValue, out processedValue);
                        fieldValue = processedValue;
                    }

                    // Date and date-time values that fail to parse are passed as text, leaving the
                    // repository to accept or reject them.
                    if (field.FieldType == FieldType.DateTime || field.FieldType == FieldType.Date)
                    {
                        DateTime val;
                        if (DateTime.TryParse(fieldValue, out val))
                        {
                            fields.Add(field.Name, val);
                        }
                        else
                        {
                            fields.Add(field.Name, fieldValue);
                        }
                    }
                    else if (field.FieldType == FieldType.Time)
                    {
                        DateTime val;
                        // A fixed date is put in front so that DateTime.TryParse accepts a bare
                        // time. Only the hour, minute, second and millisecond are kept.
                        if (DateTime.TryParse("04/12/2016 " +
                               fieldValue, out val))
                        {
                            fields.Add(field.Name, new TimeOfDay(
                                val.Hour,
                                val.Minute,
                                val.Second,
                                val.Millisecond));
                        }
                        else
                        {
                            fields.Add(field.Name, fieldValue);
                        }
                    }
                    else if (field.FieldType == FieldType.String)
                    {
                        if (this.TruncateLongValues)
                        {
                            // With truncation on, a value "ABCDEFGH" for a field of length 5 is
                            // stored as "ABCDE".
                            if (fieldValue != null && field.Length < fieldValue.Length)
                            {
                                fields.Add(field.Name, fieldValue.Substring(0, field.Length));
                                continue;
                            }
                        }
                        fields.Add(field.Name, fieldValue);
                    }
                    else
                    {
                        fields.Add(field.Name, fieldValue);
                    }
                }
            }

            DocumentInfo doc = context.CurrentDocument;
            try
            {
                doc.SetTemplate(template.Name, fields);
                doc.Save();
            }
            catch (ObnevioRepositoryException)
            {
                // On a repository error, the per-field problems are collected into one message. If
                // there are none, the original exception is rethrown unchanged.
                ICollection<BadFieldValue> badFields = doc.GetBadFieldValues();
                if (badFields.Count > 0)
                {
                    StringBuilder sb = new StringBuilder(128);
                    sb.Append("Bad Field Values: ");
                    foreach (BadFieldValue field in badFields)
                    {
                        if (field.ErrorCode != 9039 /*LFL_E_FLD_BAD_NUMERIC_VALUE*/ &&
                            field.ErrorCode != 9054 /*LFL_E_FLD_CANNOT_CONVERT_ALPHA_TO_NUMERIC*/)
                        {
                            sb.Append(string.Format("{0}({1})", field.ObjectName, field.Message));
                        }
                    }
                    // Thrown even when every bad field had one of the two excluded codes, in which
                    // case the message holds only the prefix.
                    throw new ObnevioRepositoryException(sb.ToString());
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Resolves a list path against the working directory. Rooted paths, and any path when
        /// there is no base, are returned unchanged. A name without a backslash is appended to the
        /// base: "a.tif" with base "C:\in\" gives "C:\in\a.tif". Otherwise leading ".\" segments
        /// are skipped and each "..\" removes one base segment: "..\img\a.tif" with base
        /// "C:\in\sub" gives "C:\in\img\a.tif".
        /// </summary>
        private string GetFullPath(string basePath, string relativePath)
        {
            string result = relativePath;
            string baseFolder = basePath == null ? "" : basePath.TrimEnd('\\');

            string parsePath = relativePath;
            if (!string.IsNullOrEmpty(baseFolder) && !LongPath.IsPathRooted(relativePath))
            {
                if (parsePath.LastIndexOf('\\') == -1)
                {
                    result = baseFolder + '\\' + parsePath;
                }
                else
                {
                    int i = 0;
                    while (i < parsePath.Length && parsePath[i] == '.')
                    {
                        if (i < parsePath.Length - 1 && parsePath[i + 1] == '\\')
                        {
                            i += 2;
                        }
                        else if (i < parsePath.Length - 2 && parsePath[i + 1] == '.' && parsePath[i + 2] == '\\')
                        {
                            int index = baseFolder.LastIndexOf('\\');
                            if (index != -1)
                            {
                                // When the base has no backslash left, further "..\" segments
                                // leave it unchanged.
                                baseFolder = baseFolder.Substring(0, index);
                            }
                            i += 3;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (i < parsePath.Length)
                    {
                        result = baseFolder + '\\' + parsePath.Substring(i);
                    }
                    else
                    {
                        result = baseFolder + '\\';
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when no volume has been named, and callers then use the create overloads
        /// that take no volume.
        /// </summary>
        private VolumeInfo GetImportVolume(ListImporterContext context)
        {
            if (string.IsNullOrEmpty(context.CurrentVolume))
            {
                return null;
            }

            return Volume.GetInfo(context.CurrentVolume, this.Session);
        }

        /// <summary>
        /// Returns the entry with this name only if its kind matches the request. Folders and
        /// folder shortcuts count as one kind, and every other entry type counts as the other, so
        /// asking for a document can return any non-folder entry.
        /// </summary>
        private EntryInfo FindEntryInFolder(FolderInfo parentFolder, string entryName, EntryType entryType)
        {
            EntryInfo result = Entry.TryGetEntryInfo(parentFolder, entryName, parentFolder.Session);
            if (result == null)
            {
                return null;
            }

            if (entryType == result.EntryType || IsFolderType(entryType) == IsFolderType(result.EntryType))
            {
                return result;
            }

            return null;
        }

        private bool IsFolderType(EntryType type)
        {
            return type == EntryType.Folder || type == EntryType.ShortcutToFolder;
        }

        /// <summary>
        /// Expands %(Count) markers when autoname is on, and returns true even if there is no
        /// marker. In a run of n percent signs before "(Count)", n/2 literal percent signs are
        /// emitted. An odd n inserts the counter; an even n keeps "(Count)". With counter 7 and
        /// length 4, "Inv_%(Count)" becomes "Inv_0007", "%%(Count)" becomes "%(Count)", and
        /// "%%%(Count)" becomes "%7".
        /// </summary>
        private bool ProcessName(ListImporterContext context, string name, out string finalName)
        {
            if (this.AutonameParseName)
            {
                Regex regEx = new Regex("[%]+\\(Count\\)");
                StringBuilder strResult = new StringBuilder();

                MatchCollection matches = regEx.Matches(name);
                int lastPosition = 0;
                foreach (Match match in matches)
                {
                    strResult.Append(name.Substring(lastPosition, match.Index - lastPosition));

                    string str = match.Value;
                    int i = str.Length - "(Count)".Length;

                    for (int j = 0, n = i / 2; j < n; ++j)
                    {
                        strResult.Append('%');
                    }

                    if (i % 2 == 0)
                    {
                        strResult.Append(str.Substring(i));
                    }
                    else
                    {
                        long count = context.CounterValue;
                        if (this.RetrieveCounter != null)
                        {
                            // A RetrieveCounter handler is asked for every marker, so its value
                            // replaces whatever the context counter had reached.
                            count = this.RetrieveCounter();
                        }

                        if (context.CounterValueLength <= 0)
                        {
                            strResult.Append(Convert.ToString(count));
                        }
                        else
                        {
                            strResult.Append(count.ToString(new string('0', context.CounterValueLength)));
                        }
                        // Each substituted marker consumes one number, so two markers in one name
                        // get consecutive values.
                        context.CounterValue = count + 1;
                    }
                    lastPosition = match.Index + match.Length;
                }
                if (lastPosition < name.Length)
                {
                    strResult.Append(name.Substring(lastPosition));
                }

                finalName = strResult.ToString();
                return true;
            }

            finalName = name;
            return false;
        }

        /// <summary>
        /// Enters the named child of the current folder, creating it when it is absent. The lookup
        /// uses the raw name, and only a newly created folder gets autoname substitution. If
        /// creation fails because the name is taken, an existing folder of that name is entered;
        /// failing that, a folder is created under a repository-chosen name.
        /// </summary>
        private void FolderLevelDown(ListImporterContext context, string inputFolderName)
        {
            FolderInfo parentFolder = context.GetCurrentLFFolder();

            string currentFolderName = inputFolderName;
            try
            {
                FolderInfo currentFolder = (FolderInfo)this.FindEntryInFolder(parentFolder, currentFolderName, EntryType.Folder);

                if (currentFolder == null)
                {
                    // Only Auto-rename for first attempt.
                    String processedName;
                    if (this.ProcessName(context, currentFolderName, out processedName))
                    {
                        currentFolderName = processedName;
                    }

                    using (currentFolder = new FolderInfo(parentFolder.Session))
                    {
                        // EntryNameOption.Fail makes a name clash raise the repository exception
                        // handled below, instead of renaming silently.
                        currentFolder.Create(parentFolder, currentFolderName, EntryNameOption.Fail);
                        currentFolder.Dispose();
                        context.FolderLevelDown(currentFolder);
                    }
                }
                else
                {
                    context.FolderLevelDown(currentFolder);
                }
            }
            catch (ObnevioRepositoryException ex)
            {
                // Check if the create failed due to duplicate name.
                if (ex.ErrorCode == 9002)
                {
                    // Duplicate, then simply verify if it is a folder.
                    try
                    {
                        FolderInfo folder = (FolderInfo)this.FindEntryInFolder(parentFolder, currentFolderName, EntryType.Folder);
                        if (folder == null)
                        {
                            throw new ObjectNotFoundException();
                        }
                        context.FolderLevelDown(folder);
                    }
                    catch (Exception)
                    {
                        // Can't find a folder means the duplicate one is on a document, rename the current folder.
                        using (FolderInfo folder = new FolderInfo(parentFolder.Session))
                        {
                            // RenameIfExists lets the repository pick a free name next to the
                            // clashing entry.
                            folder.Create(parentFolder, currentFolderName, EntryNameOption.RenameIfExists);
                            folder.Dispose();
                            context.FolderLevelDown(folder);
                        }
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        private void RenameEntry(EntryInfo entry, String newName)
        {
            entry.MoveTo(entry.GetParentFolder(), newName, EntryNameOption.None);
        }

        /// <summary>
        /// Steps up one level; the root folder is never left.
        /// </summary>
        private void FolderLevelUp(ListImporterContext context)
        {
            context.FolderLevelUp();
        }

        /// <summary>
        /// Returns the text between the first '(' and the last ')', so nested parentheses survive:
        /// "DOCUMENT(Report (final))" gives "Report (final)". Without either parenthesis the whole
        /// input comes back. A ')' before the '(' gives "".
        /// </summary>
        private string StripParenttheses(string input)
        {
            int pos = input.IndexOf('(');

            if (pos != -1)
            {
                int toPos = input.LastIndexOf(')');
                if (toPos != -1)
                {
                    return input.Substring(pos + 1, Math.Max(0, toPos - pos - 1));
                }
            }
            return input;
        }

        /// <summary>
        /// Reads one field starting at pos and leaves pos after it, or at -1 once the text is used
        /// up. A quoted field ends at its closing quote, a doubled quote adds a literal quote, and
        /// spaces plus one comma after it are skipped: "\"a\"\"b\",x" gives a"b with pos at 7. An
        /// unquoted field ends at the delimiter, or at a comma when none is given.
        /// </summary>
        private string ParseQuotedString(string source, ref int pos, string delimiter = null)
        {
            // A pos of -1 restarts at the beginning, so callers check for -1 before asking for
            // another field.
            int myPos = Math.Max(0, pos);
            string resultString = delimiter;
            StringBuilder sb = new StringBuilder(source.Length);
            if (source[myPos] == '"' && source.IndexOf('"', myPos + 1) != -1)
            {
                // Need to parse quote string
                sb.Append(Tokenize(source, "\"", ref myPos));

                while (myPos >= 0 && myPos < source.Length && source[myPos] == '"')
                {
                    sb.Append("\"");
                    // The closing quote is searched for two characters on, past the doubled quote,
                    // and the next segment is read only when one exists.
                    if (source.IndexOf('"', myPos + 2) != -1)
                    {
                        sb.Append(Tokenize(source, "\"", ref myPos));
                    }
                }

                while (myPos >= 0 && myPos < source.Length && source[myPos] == ' ')
                {
                    myPos++;
                }

                if (myPos >= 0 && myPos < source.Length && source[myPos] == ',')
                {
                    myPos++;
                }
            }
            else
            {
                int type1Pos = -1;
                if (string.IsNullOrEmpty(resultString))
                {
                    resultString = ",";
                    type1Pos = source.IndexOf(resultString, myPos);
                }
                else
                {
                    type1Pos = source.IndexOf(resultString, myPos);
                    if (type1Pos == -1)
                    {
                        // When the given delimiter does not occur, a newline is used instead,
                        // which in practice takes the rest of the line.
                        resultString = "\n";
                        type1Pos = source.IndexOf(resultString, myPos);
                    }
                }

                // A field that starts right at the delimiter is empty. Only that delimiter is
                // skipped here, because Tokenize would skip every leading delimiter and return the
                // next field instead.
                if (type1Pos != myPos)
                {
                    sb.Append(Tokenize(source, resultString, ref myPos));
                }
                else
                {
                    myPos++;
                }
            }
            pos = myPos;
            return sb.ToString();
        }

        /// <summary>
        /// Returns the text from pos up to the next character found in delimiter, skipping any
        /// delimiter characters at the start. Afterwards pos is past that delimiter, or -1 when
        /// nothing follows. Tokenize("EN,3", ",", ref 0) gives "EN" with pos 3, and a second call
        /// gives "3" with pos -1. An out-of-range pos returns "" and leaves pos unchanged.
        /// </summary>
        private string Tokenize(string input, string delimiter, ref int pos)
        {
            if (pos < 0 || pos >= input.Length)
            {
                return "";
            }

            int current = pos;
            for (; current < input.Length; current++)
            {
                if (delimiter.IndexOf(input[current]) == -1)
                {
                    break;
                }
            }

            if (current < input.Length)
            {
                int next = input.IndexOfAny(delimiter.ToCharArray(), current);
                if (next == -1)
                {
                    pos = -1;
                    return input.Substring(current);
                }

                // A delimiter in the last position ends the input, so pos becomes -1 rather than
                // pointing past the end.
                if (next == input.Length - 1)
                {
                    pos = -1;
                }
                else
                {
                    pos = next + 1;
                }
                return input.Substring(current, next - current);
            }
            else
            {
                pos = -1;
                return "";
            }
        }

        /// <summary>
        /// Import an image on the specified position.
        /// </summary>
        /// <param name="LFDoc">Where to import to.</param>
        /// <param name="nPage">Page number to import to.</param>
        /// <param name="imagePath">Path to where the file is located.</param>
        /// <param name="bOCRImages">Set whether not OCR</param>
        /// <returns>the number of pages imported</returns>
        private int ImportImageFile(DocumentInfo LFDoc, int nPage, string imagePath, bool bOCRImages)
        {
            // Inserts every frame of the image file as a new page after nPage and returns the
            // frame count. Frames above 8 bits per pixel are converted to lossy JPEG at the user's
            // quality setting. Other frames keep their encoding when it is server compatible,
            // matches the user's default black-and-white or color format and codec, or is a JPEG
            // with PreserveJPEG set. The rest are converted to the default black-and-white or
            // color format, chosen from the palette.
            UserAttributeSettings uaSetting = new UserAttributeSettings(LFDoc.Session);
            using (FileStream stream = LongFile.OpenRead(imagePath))
            {
                LfiBitmapDecoder decoder = new LfiBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat);
                int nframes = decoder.Frames.Count;
                for (int i = 0; i < nframes; ++i)
                {
                    // Each frame gets its own temporary file, which the finally block deletes.
                    String tempMinimalFile = LongPath.GetTempFileName();
                    string tempLocationsFile = "";
                    string tempTextFile = "";

                    try
                    {
                        if (decoder.Frames[i].Format.BitsPerPixel > 8)
                        {
                            new LfiImageConverter() { Quality = uaSetting.JPEGCompression }.ConvertFile(
                               imagePath, i, tempMinimalFile,
                               LfImaging.LfiContainerFormat.Jpeg, LfImaging.LfiBitmapCodec.JPEG_LOSSY
                               );
                        }
                        else
                        {
                            bool bColor = true;
                            bool bColorPresumed = IsColorBasedOnPaletteType(decoder.Frames[i]);

                            bColor = IsServerCompatible(decoder, i);
                            // These overrides check the container and codec of the source against
                            // the user's defaults for the frame's presumed color kind, and keep
                            // the frame unconverted when they match.
                            if (!bColorPresumed && decoder.ContainerFormat == uaSetting.DefaultBWFormat && decoder.Frames[i].Codec == uaSetting.DefaultBWCodec)
                            {
                                bColor = true;
                            }

                            if (bColorPresumed && decoder.ContainerFormat == uaSetting.DefaultColorFormat && decoder.Frames[i].Codec == uaSetting.DefaultColorCodec)
                            {
                                bColor = true;
                            }

                            if (uaSetting.PreserveJPEG && decoder.ContainerFormat == LfImaging.LfiContainerFormat.Jpeg)
                            {
                                bColor = true;
                            }

                            if (!bColor)
                            {
                                if (!bColorPresumed)
                                {
                                    new LfiImageConverter() { Quality = uaSetting.JPEGCompression }.ConvertFile(
                                        imagePath, i, tempMinimalFile,
                                        uaSetting.DefaultBWFormat, uaSetting.DefaultBWCodec);
                                }
                                else
                                {
                                    new LfiImageConverter() { Quality = uaSetting.JPEGCompression }.ConvertFile(
                                        imagePath, i, tempMinimalFile,
                                        uaSetting.DefaultColorFormat, uaSetting.DefaultColorCodec);
                                }
                            }
                            else if (nframes == 1)
                            {
                                // A single-frame file that is kept is copied whole, which avoids
                                // decoding and re-encoding it.
                                LongFile.Copy(imagePath, tempMinimalFile, true);
                            }
                            else
                            {
                                // A frame of a multi-frame file is extracted on its own, in its
                                // original container and codec.
                                new LfiImageConverter().ConvertFile(
                                        imagePath, i, tempMinimalFile,
                                        decoder.ContainerFormat, decoder.Frames[i].Codec);
                            }
                        }

                        // Frame i becomes page nPage + i + 1, so with nPage 3, two frames become
                        // pages 4 and 5.
                        PageInfo pageInfo = LFDoc.InsertPage(nPage + i + 1);
                        // Write page parts
                        ILocationTransform transform = null;

                        using (FileStream strmFile = LongFile.OpenRead(tempMinimalFile))
                        {
                            strmFile.Seek(0, SeekOrigin.Begin);
                            // The image part is sized from the temporary file's length and filled
                            // with its bytes.
                            using (System.IO.Stream s = pageInfo.WritePagePart(PagePart.Image, (int)strmFile.Length))
                            {
                                strmFile.CopyTo(s);
                            }
                        }

                        if (!string.IsNullOrEmpty(tempTextFile))
                        {
                            pageInfo.ClearPagePart(PagePart.Text);
                            pageInfo.ClearPagePart(PagePart.WordLocation);

                            using (var wordPart = pageInfo.WriteTextPagePart())
                            {
                                using (var reader = LongFile.OpenText(tempTextFile))
                                {
                                    char[] buffer = new char[1024 * 16];
                                    while (!reader.EndOfStream)
                                    {
                                        int read = reader.Read(buffer, 0, buffer.Length);
                                        if (read > 0)
                                        {
                                            wordPart.Write(buffer, 0, read);
                                        }
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(tempLocationsFile))
                            {
                                using (var strmFile = LongFile.OpenRead(tempLocationsFile))
                                {
                                    try
                                    {
                                        long length = strmFile.Length;
                                        using (var locationWriter = pageInfo.WriteLocationsPagePart((int)length))
                                        {
                                            byte[] data = new byte[8];
                                            if (transform == null)
                                            {
                                                for (long k = 0; k < length; k += 8)
                                                {
                                                    strmFile.Read(data, 0, 8);
                                                    int x1 = (int)((int)data[0] + (int)data[1] * 256);
                                                    int y1 = (int)((int)data[2] + (int)data[3] * 256);
                                                    int x2 = (int)((int)data[4] + (int)data[5] * 256);
                                                    int y2 = (int)((int)data[6] + (int)data[7] * 256);
                                                    LfRectangle lfRect = new LfRectangle(x1, y1, x2, y2);
                                                    locationWriter.Write(lfRect);
                                                }
                                            }
                                            else
                                            {
                                                for (long k = 0; k < length; k += 8)
                                                {
                                                    strmFile.Read(data, 0, 8);
                                                    int x1 = (int)((int)data[0] + (int)data[1] * 256);
                                                    int y1 = (int)((int)data[2] + (int)data[3] * 256);
                                                    int x2 = (int)((int)data[4] + (int)data[5] * 256);
                                                    int y2 = (int)((int)data[6] + (int)data[7] * 256);
                                                    IARectangle iaRect = new IARectangle(x1, y1, x2, y2);
                                                    IARectangle temp = transform.ReverseTransform(iaRect);
                                                    LfRectangle lfRect = new LfRectangle(temp.Left, temp.Top, temp.Right - temp.Left, temp.Bottom - temp.Top);
                                                    locationWriter.Write(lfRect);
                                                }
                                            }
                                        }
                                    }
                                    catch (EndOfStreamException)
                                    {
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (tempLocationsFile != null && tempLocationsFile != "")
                        {
                            this.DeleteTempFile(tempLocationsFile);
                        }

                        if (tempTextFile != null && tempTextFile != "")
                        {
                            this.DeleteTempFile(tempTextFile);
                        }

                        if (tempMinimalFile != imagePath)
                        {
                            this.DeleteTempFile(tempMinimalFile);
                        }
                    }
                }
                return nframes;
            }
        }

        /// <summary>
        /// Treats a frame as black-and-white only when its palette has exactly two gray entries,
        /// each pure black or pure white. Any other palette, including a grayscale one, counts as
        /// color. Without a palette, anything above 1 bit per pixel counts as color. For example,
        /// {Black, White} gives false and {Black, Gray} gives true.
        /// </summary>
        bool IsColorBasedOnPaletteType(LfiBitmapFrame frame)
        {
            BitmapPalette palette = frame.Palette;
            if (palette == null)
            {
                return frame.Format.BitsPerPixel > 1;
            }

            bool bIsGreyScale = true;
            bool bIsJustBlackAndWhite = false;
            foreach (var c in palette.Colors)
            {
                if (c.R != c.G || c.R != c.B || c.G != c.B)
                {
                    bIsGreyScale = false;
                    break;
                }
            }
            if (bIsGreyScale && palette.Colors.Count == 2)
            {
                if (palette.Colors[0] == System.Windows.Media.Colors.White ||
                    palette.Colors[0] == System.Windows.Media.Colors.Black)
                {
                    if (palette.Colors[1] == System.Windows.Media.Colors.White ||
                        palette.Colors[1] == System.Windows.Media.Colors.Black)
                    {
                        bIsJustBlackAndWhite = true;
                    }
                }
            }

            return !bIsJustBlackAndWhite;
        }

        /// <summary>
        /// Frames that can be stored without conversion: lossy JPEG in a JPEG container, and in a
        /// TIFF container lossy JPEG, CCITT4 frames that are not 1 bit per pixel, and RLE frames
        /// that are 1 bit per pixel. Every other combination returns false.
        /// </summary>
        private bool IsServerCompatible(LfiBitmapDecoder decoder, int index)
        {
            if (index < 0 || index > decoder.Frames.Count)
                return false;

            switch (decoder.ContainerFormat)
            {
                case LfImaging.LfiContainerFormat.Jpeg:
                    return decoder.Frames[index].Codec == LfImaging.LfiBitmapCodec.JPEG_LOSSY;
                case LfImaging.LfiContainerFormat.Tiff:
                    switch (decoder.Frames[index].Codec)
                    {
                        case LfImaging.LfiBitmapCodec.JPEG_LOSSY: return true;
                        case LfImaging.LfiBitmapCodec.CCITT4: return decoder.Frames[index].Format.BitsPerPixel != 1;
                        case LfImaging.LfiBitmapCodec.RLE: return decoder.Frames[index].Format.BitsPerPixel == 1;
                        default: return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Looks up the Content Type value under the extension's key in HKEY_CLASSES_ROOT, and
        /// falls back to "application/unknown" when there is no extension, no key or no value. An
        /// extension given without a dot, such as "doc", gets one added first.
        /// </summary>
        private string GetMimeType(string strExt)
        {
            string strMimeType = "application/unknown";
            string strMimeTypeMsg = "application/msoutlook";

            if (string.IsNullOrEmpty(strExt))
            {
                return strMimeType;
            }

            if (strExt[0] != '.')
            {
                strExt = "." + strExt;
            }
            // Outlook has a problem where unknown messages (undefined in the registry) may have a mime-type of application/octet-stream.
            // We check for this extension and assign the proper mime type.
            int nResult = String.Compare(".msg", strExt, true);
            if (nResult == 0)
            {
                return strMimeTypeMsg;
            }

            // The key is opened read-only and closed after the value has been read.
            RegistryKey typeKey = Registry.ClassesRoot.OpenSubKey(strExt, false);
            if (typeKey != null)
            {
                if (typeKey.GetValue("Content Type") != null)
                {
                    strMimeType = typeKey.GetValue("Content Type").ToString();
                }
                typeKey.Close();
            }
            return strMimeType;
        }

        /// <summary>
        /// Ignores every failure, so a temporary file that cannot be deleted never interrupts or
        /// fails an import.
        /// </summary>
        private void DeleteTempFile(String path)
        {
            try
            {
                LongFile.Delete(path);
            }
            catch
            {
            }
        }
        #endregion
    }
}
