/*
 * Stores the agent's global settings, email counts and profile keys as values under
 * HKEY_LOCAL_MACHINE, and migrates them from the earlier product's keys. SaveSettings and
 * LoadSettings form a pair: each setting is written in a form the matching read accepts, and the
 * LegacySettings flag that SaveSettings writes decides whether LoadSettings rewrites the OCR
 * options. SaveCount/LoadCount and their per-profile versions keep a numeric string under the
 * Count value. CopySettingsFromIA8 reads the 32-bit registry view, copies settings, columns and
 * per-profile counts into the current keys, and then writes MigrateRegs so that a later call can
 * return early.
 */
using System;
using System.Reflection;
using static Obnevio.ImportAgent.Library.Resources;
using Microsoft.Win32;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Class for handling the saving and loading of the settings and profiles.
    /// Settings are stored in HKEY_LOCAL_MACHINE/Software/Obnevio/Import Agent/Settings.
    /// Profiles are stored in HKEY_LOCAL_MACHINE/Software/Obnevio/Import Agent/Profiles/{Profile Name}.
    /// </summary>
    public class Persistence
    {
        /// <summary>
        /// Root key of the current product; the Settings, Columns and Profiles keys are built from
        /// it, and CheckRights opens it to test write access.
        /// </summary>
        public const string strIASaveKey = "Software\\Obnevio\\Import Agent";
        /// <summary>
        /// Root of the earlier product, read only through the 32-bit registry view in
        /// CopySettingsFromIA8; if it is absent there, that method copies nothing.
        /// </summary>
        public const string strIA8SaveKey = "Software\\Obnevio\\Import Agent 8";
        /// <summary>
        /// Source of the per-profile keys whose Count values CopySettingsFromIA8 copies into the
        /// current Profiles key.
        /// </summary>
        public const string strProfilesKey = "Software\\Obnevio\\Import Agent 8\\Profiles";
        /// <summary>
        /// Source of the earlier settings values; only when this key exists does
        /// CopySettingsFromIA8 check MigrateRegs and copy the settings values.
        /// </summary>
        public const string strOldSettingsKey = "Software\\Obnevio\\Import Agent 8\\Settings";
        /// <summary>
        /// Settings key used by SaveSettings, LoadSettings, SaveCount and LoadCount, and the target
        /// of the migrated settings values.
        /// </summary>
        public const string strSettingsKey = "Software\\Obnevio\\Import Agent\\Settings";
        public const string PROFILENAME = "ProfileName";
        public const string MONITOREDDIRECTORY = "MonitoredDirectory";
        public const string MONITORSUBDIRECTORIES = "MonitorSubdirectories";
        public const string FAILEDDIRECTORY = "FailedDirectory";
        public const string SUCCESSDIRECTORY = "SuccessDirectory";
        public const string ALLFILES = "AllFiles";
        public const string FILTERS = "Filters";
        public const string SERVER = "Server";
        public const string CLOUDACCOUNTID = "CloudAccountId";
        public const string REPOSITORY = "Repository";
        public const string USESSL = "UseSSL";
        public const string USERNAME = "Username";
        public const string PASSWORD = "Password";
        public const string DOCNAME = "DocName";
        public const string DOCFOLDER = "DocFolder";
        public const string DOCALTFOLDER = "DocAltFolder";
        public const string DOCVOLUME = "DocVolume";
        public const string DOCTEMPLATE = "DocTemplate";
        public const string DOCFIELDS = "DocFields";
        public const string DOCTAGS = "DocTags";
        public const string DOCHANDLING = "DocHandling";
        public const string EDOCHANDLING = "EDocHandling";
        public const string IMPORTALWAYS = "ImportAlways";
        public const string SCHEDULE = "Schedule";
        public const string ENABLED = "Enabled";
        public const string COLLISIONHANDLING = "CollisionHandling";
        public const string FOLDERHANDLING = "FolderHandling";
        public const string OCRIMAGES = "OCRImages";
        public const string INDEXTEXT = "IndexText";
        public const string SPLITTEXTFILES = "SplitTextFiles";
        public const string LINESPERPAGE = "LinesPerPage";
        public const string INTERVAL = "Interval";
        public const string MINIMUMAGE = "MinimumAge";
        public const string TEXTEXTENSIONS = "TextExtensions";
        public const string IMAGEEXTENSIONS = "ImageExtensions";
        public const string IMPORTLISTFILES = "ImportListFiles";
        public const string IMPORTXMLFILES = "ImportXmlFiles";
        public const string IMPORTBRIEFCASEFILES = "ImportBriefcaseFiles";
        public const string IMPORTORDER = "ImportOrder";
        public const string TRUNCATELONGVALUES = "TruncateLongValues";
        public const string IMPORT_THREAD_COUNT = "ImportThreadCount";
        public const string PARALLEL_MODE = "ParallelMode";
        public const string LOGLEVEL = "LogLevel";
        public const string OCRLANGUAGE = "OCRLanguage";
        public const string OCRDECOLUMNIZE = "OCRDecolumnize";
        /// <summary>
        /// Read only by the legacy OCR conversion in LoadSettings; SaveSettings does not write this
        /// value.
        /// </summary>
        public const string OCRAUTOORIENT = "OCRAutoOrient";
        /// <summary>
        /// LoadSettings and SaveSettings both use this value name, so changing the string would
        /// stop existing stored values from being read.
        /// </summary>
        public const string OCRCLEANUPROTATE = "OcrRotateImage";
        public const string EXCEPTIONFOLDER = "ExceptionFolder";
        public const string OCRPRIORITY = "OCRPriority";
        public const string OCR_PERFORM_IMAGE_ENHANCEMENT = "PerformImageEnhancement";
        public const string OCR_ROTATE_TYPE = "OcrRotateType";
        public const string OCR_DESKEW = "OcrDeskew";
        public const string OCR_DESPECKLE = "OcrDespeckle";
        public const string OCR_DESPECKLE_SIZE = "OcrDespeckleSize";
        public const string OCR_HORIZLINEREMOVAL = "OcrHorizLineRemoval";
        public const string OCR_VERTLINEREMOVAL = "OcrVertLineRemoval";
        public const string OCR_LINEREMOVALCHARPROTECTION = "LineRemovalCharProtection";
        public const string DCC_SCHEDULER = "DCCScheduler";
        public const string DCC_SCHEDULER_PORT = "DCCSchedulerPort";
        public const string DCC_ENABLED = "DCCEnabled";
        public const string DCC_OCR_TIMEOUT = "DCCOCRTimeout";
        public const string OCR_IMPORT_MODIFIED_IMAGE = "ImportModifiedImage";
        public const string PDFGENERATEPAGES = "GeneratePdfImages";
        public const string PDFKEEPORIGINAL = "KeepOriginalPdf";
        public const string PDFPRESERVEANNOTATION = "PreservePdfAnnotation";
        public const string PDFIMPORTMONO = "ImportMonochromeImage";
        public const string PDFIGNORENATIVETEXT = "IgnoreNativeText";
        public const string PDFUSECUSTOMDPI = "SetPdfImageDpi";
        public const string PDFPDFIMAGEDPI = "PdfImportResolution";
        /// <summary>
        /// SaveSettings sets this to False; LoadSettings treats a missing value as True and then
        /// may run the legacy OCR conversion.
        /// </summary>
        public const string LAGACYSETTINGS = "LegacySettings";

        /// <summary>
        /// The same value name holds the global count in the Settings key and each profile's count
        /// in its own Profiles subkey.
        /// </summary>
        public const string COUNT = "Count";
        public const string LANGUAGE = "Language";
        public const string MIGRATED = "Migrated";
        /// <summary>
        /// Marker that CopySettingsFromIA8 writes as the string "true" when it finishes; a
        /// non-empty string stops later settings copies.
        /// </summary>
        public const string MIGRATEREGS = "MigrateRegs";

        /// <summary>
        /// Checks the rights of the current to user to make sure they have access to the necessary registry key.
        /// </summary>
        public static void CheckRights()
        {
            // CreateSubKey opens the key for writing or creates it, so a process without write
            // rights to HKLM gets an exception here; the handle is disposed at once because only
            // the access check matters.
            using (_ = Registry.LocalMachine.CreateSubKey(strIASaveKey))
            {
            }
        }

        /// <summary>
        /// Runs the migration tool if it exists next to the entry assembly.
        /// </summary>
        public static void CheckUpgrade()
        {
            // The tool is looked for in the directory of the entry assembly, not in the current
            // working directory.
            string path = LongPath.Combine(LongPath.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ImportAgentMigration.exe");
            if (LongFile.Exists(path))
            {
                var proc = new System.Diagnostics.Process { StartInfo = { FileName = path } };
                proc.Start();
                // WaitForExit blocks, so the caller goes on only after the migration tool has
                // exited; if the file is missing, nothing runs.
                proc.WaitForExit();
            }
        }

        /// <summary>
        /// Saves the given settings object.
        /// </summary>
        /// <returns>true if any changes were made else false.</returns>
        public static bool SaveSettings(Settings settings)
        {
            // Set only when a compared value differs; the LegacySettings write at the end does not
            // affect it.
            bool hasChanges = false;
            // save the settings to the registry
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(strSettingsKey))
            {
                // Save interval
                if (k.GetValue(INTERVAL)?.ToString() != settings.lInterval.ToString())
                {
                    // Each setting uses the same pattern: the stored value's string form is
                    // compared with the new value's string form, and the value is written only on
                    // a mismatch. A missing value gives null, which differs from any non-null
                    // string, so on a first save every such value is written. Example: a stored
                    // "10" and lInterval 10 give "10" == "10", so nothing is written.
                    k.SetValue(INTERVAL, settings.lInterval);
                    hasChanges = true;
                }
                // Save minimum age
                if (k.GetValue(MINIMUMAGE)?.ToString() != settings.lMinimumAge.ToString())
                {
                    k.SetValue(MINIMUMAGE, settings.lMinimumAge);
                    hasChanges = true;
                }
                // Save text file extensions
                if (k.GetValue(TEXTEXTENSIONS)?.ToString() != Settings.GetExtensionsString(settings.scTextExtensions))
                {
                    k.SetValue(TEXTEXTENSIONS, Settings.GetExtensionsString(settings.scTextExtensions));
                    hasChanges = true;
                }
                // Save image file extensions
                if (k.GetValue(IMAGEEXTENSIONS)?.ToString() != Settings.GetExtensionsString(settings.scImageExtensions))
                {
                    k.SetValue(IMAGEEXTENSIONS, Settings.GetExtensionsString(settings.scImageExtensions));
                    hasChanges = true;
                }
                // Save import of list files
                if (k.GetValue(IMPORTLISTFILES)?.ToString() != settings.bImportListFiles.ToString())
                {
                    // RegistryKey.SetValue stores a bool as a REG_SZ string "True" or "False".
                    // This is what lets LoadSettings read it back with a string cast and
                    // bool.Parse. A hand-entered "true" differs from "True" in this case-sensitive
                    // comparison, so it is rewritten and hasChanges becomes true.
                    k.SetValue(IMPORTLISTFILES, settings.bImportListFiles);
                    hasChanges = true;
                }
                // Save import of xml files
                if (k.GetValue(IMPORTXMLFILES)?.ToString() != settings.bImportXmlFiles.ToString())
                {
                    k.SetValue(IMPORTXMLFILES, settings.bImportXmlFiles);
                    hasChanges = true;
                }
                // Save import of briefcase files
                if (k.GetValue(IMPORTBRIEFCASEFILES)?.ToString() != settings.bImportBriefcaseFiles.ToString())
                {
                    k.SetValue(IMPORTBRIEFCASEFILES, settings.bImportBriefcaseFiles);
                    hasChanges = true;
                }
                // Save import order
                if (k.GetValue(IMPORTORDER)?.ToString() != ((int)settings.nImportOrder).ToString())
                {
                    // Casting to int makes SetValue store a REG_DWORD. LoadSettings unboxes that
                    // value directly back to the enum.
                    k.SetValue(IMPORTORDER, (int)settings.nImportOrder);
                    hasChanges = true;
                }
                // Save truncate long values
                if (k.GetValue(TRUNCATELONGVALUES)?.ToString() != settings.bTruncateLongValues.ToString())
                {
                    k.SetValue(TRUNCATELONGVALUES, settings.bTruncateLongValues);
                    hasChanges = true;
                }
                // Save OCR language
                if (k.GetValue(OCRLANGUAGE)?.ToString() != settings.DccOcrSettings.Ocr_Language)
                {
                    // When the stored value is missing and Ocr_Language is null, both sides are
                    // null and compare equal, so nothing is written.
                    k.SetValue(OCRLANGUAGE, settings.DccOcrSettings.Ocr_Language);
                    hasChanges = true;
                }
                // Save decolumnize
                if (k.GetValue(OCRDECOLUMNIZE)?.ToString() != settings.DccOcrSettings.Ocr_Decolumnize.ToString())
                {
                    k.SetValue(OCRDECOLUMNIZE, settings.DccOcrSettings.Ocr_Decolumnize);
                    hasChanges = true;
                }
                // Save autorotate
                if (k.GetValue(OCRCLEANUPROTATE)?.ToString() != settings.DccOcrSettings.Ocr_RotateImage.ToString())
                {
                    k.SetValue(OCRCLEANUPROTATE, settings.DccOcrSettings.Ocr_RotateImage);
                    hasChanges = true;
                }
                // Save exception folder
                if (k.GetValue(EXCEPTIONFOLDER)?.ToString() != settings.exceptionFolder)
                {
                    // Same null rule as the OCR language: a missing value with a null
                    // exceptionFolder causes no write.
                    k.SetValue(EXCEPTIONFOLDER, settings.exceptionFolder);
                    hasChanges = true;
                }
                // Save OCR Optimization
                if (k.GetValue(OCRPRIORITY)?.ToString() != settings.DccOcrSettings.Ocr_Optimization.ToString())
                {
                    // An int is stored as REG_DWORD; LoadSettings reads it back with
                    // Convert.ToInt32, which accepts that form.
                    k.SetValue(OCRPRIORITY, settings.DccOcrSettings.Ocr_Optimization);
                    hasChanges = true;
                }

                if (k.GetValue(OCR_PERFORM_IMAGE_ENHANCEMENT)?.ToString() != settings.DccOcrSettings.Ocr_PerformImageEnhancement.ToString())
                {
                    k.SetValue(OCR_PERFORM_IMAGE_ENHANCEMENT, settings.DccOcrSettings.Ocr_PerformImageEnhancement);
                    hasChanges = true;
                }

                if (k.GetValue(OCR_ROTATE_TYPE)?.ToString() != settings.DccOcrSettings.Ocr_RotationType.ToString())
                {
                    k.SetValue(OCR_ROTATE_TYPE, settings.DccOcrSettings.Ocr_RotationType);
                    hasChanges = true;
                }

                if (k.GetValue(OCR_DESKEW)?.ToString() != settings.DccOcrSettings.Ocr_Deskew.ToString())
                {
                    k.SetValue(OCR_DESKEW, settings.DccOcrSettings.Ocr_Deskew);
                    hasChanges = true;
                }

                if (k.GetValue(OCR_DESPECKLE)?.ToString() != settings.DccOcrSettings.Ocr_Despeckle.ToString())
                {
                    k.SetValue(OCR_DESPECKLE, settings.DccOcrSettings.Ocr_Despeckle);
                    hasChanges = true;
                }

                if (k.GetValue(OCR_DESPECKLE_SIZE)?.ToString() != settings.DccOcrSettings.Ocr_SpeckleSize.ToString())
                {
                    k.SetValue(OCR_DESPECKLE_SIZE, settings.DccOcrSettings.Ocr_SpeckleSize);
                    hasChanges = true;
                }

                if (k.GetValue(OCR_HORIZLINEREMOVAL)?.ToString() != settings.DccOcrSettings.Ocr_HorizLineRemoval.ToString())
                {
                    k.SetValue(OCR_HORIZLINEREMOVAL, settings.DccOcrSettings.Ocr_HorizLineRemoval);
                    hasChanges = true;
                }

                if (k.GetValue(OCR_VERTLINEREMOVAL)?.ToString() != settings.DccOcrSettings.Ocr_VertLineRemoval.ToString())
                {
                    k.SetValue(OCR_VERTLINEREMOVAL, settings.DccOcrSettings.Ocr_VertLineRemoval);
                    hasChanges = true;
                }

                if (k.GetValue(OCR_LINEREMOVALCHARPROTECTION)?.ToString() != settings.DccOcrSettings.Ocr_LineRemovalCharProtection.ToString())
                {
                    k.SetValue(OCR_LINEREMOVALCHARPROTECTION, settings.DccOcrSettings.Ocr_LineRemovalCharProtection);
                    hasChanges = true;
                }

                if (k.GetValue(OCR_IMPORT_MODIFIED_IMAGE)?.ToString() != settings.DccOcrSettings.ImportModifiedImage.ToString())
                {
                    k.SetValue(OCR_IMPORT_MODIFIED_IMAGE, settings.DccOcrSettings.ImportModifiedImage);
                    hasChanges = true;
                }

                // Save user preference of using DCC OCR against local OCR
                if (k.GetValue(DCC_ENABLED)?.ToString() != settings.UseDccOcr.ToString())
                {
                    // Like the other bools, UseDccOcr is stored as "True" or "False", and
                    // LoadSettings reads it with Convert.ToBoolean.
                    k.SetValue(DCC_ENABLED, settings.UseDccOcr);
                    hasChanges = true;
                }
                // Save timeout 
                if (k.GetValue(DCC_OCR_TIMEOUT)?.ToString() != settings.DccOCRTimeout.ToString())
                {
                    k.SetValue(DCC_OCR_TIMEOUT, settings.DccOCRTimeout);
                    hasChanges = true;
                }
                // Save scheduler address
                if (k.GetValue(DCC_SCHEDULER)?.ToString() != settings.DccOcrSettings.SchedulerName.ToString())
                {
                    k.SetValue(DCC_SCHEDULER, settings.DccOcrSettings.SchedulerName);
                    hasChanges = true;
                }
                // Save scheduler port
                if (k.GetValue(DCC_SCHEDULER_PORT)?.ToString() != settings.DccOcrSettings.PortNumber.ToString())
                {
                    k.SetValue(DCC_SCHEDULER_PORT, settings.DccOcrSettings.PortNumber);
                    hasChanges = true;
                }
                // Save thread count
                if (k.GetValue(IMPORT_THREAD_COUNT)?.ToString() != settings.lImportThreadCount.ToString())
                {
                    // The thread count is compared by its string form, so a stored "4" and a count
                    // of 4 match whether the stored value is a string or a DWORD.
                    k.SetValue(IMPORT_THREAD_COUNT, settings.lImportThreadCount);
                    hasChanges = true;
                }
                // Save parallel mode
                if (k.GetValue(PARALLEL_MODE)?.ToString() != settings.bParallelMode.ToString())
                {
                    k.SetValue(PARALLEL_MODE, settings.bParallelMode);
                    hasChanges = true;
                }
                // Written on every save, whether or not anything changed. After this, LoadSettings
                // skips the legacy OCR conversion, so the OCR values saved above are used exactly
                // as stored.
                k.SetValue(LAGACYSETTINGS, false);
            }
            return hasChanges;
        }

        /// <summary>
        /// Loads settings from system registry entries
        /// </summary>
        ///<returns> Settings instance </returns>
        public static Settings LoadSettings()
        {
            // When the Settings key is missing, this instance is returned unchanged, with whatever
            // defaults the Settings constructor gives.
            Settings settings = new Settings();
            bool bCreateKey = false;

            // Opened read-only, so loading needs no write access unless the key has to be created
            // afterwards.
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(strSettingsKey, false))
            {
                if (k == null)
                {
                    bCreateKey = true;
                }
                if (k != null)
                {
                    // The string cast requires these values to be REG_SZ, which is how
                    // SaveSettings writes them; the defaults, such as "10" and "30", apply only
                    // when a value is absent.
                    settings.lInterval = long.Parse((string)k.GetValue(INTERVAL, "10"));
                    settings.lMinimumAge = long.Parse((string)k.GetValue(MINIMUMAGE, "30"));
                    string strTextExtensions = (string)k.GetValue(TEXTEXTENSIONS, null);
                    if (strTextExtensions == null)
                    {
                        // A missing value falls back to the default list, but a stored empty
                        // string is passed to the parser unchanged.
                        strTextExtensions = "txt";
                    }
                    string strImageExtensions = (string)k.GetValue(IMAGEEXTENSIONS, null);
                    if (strImageExtensions == null)
                    {
                        strImageExtensions = "tif,tiff,bmp,jpg,jpeg,gif,pcx,png";
                    }

                    settings.scTextExtensions = Settings.ParseExtensionsString(strTextExtensions);
                    settings.scImageExtensions = Settings.ParseExtensionsString(strImageExtensions);
                    settings.bImportListFiles = bool.Parse((string)k.GetValue(IMPORTLISTFILES, "true"));
                    settings.bImportXmlFiles = bool.Parse((string)k.GetValue(IMPORTXMLFILES, "false"));
                    settings.bImportBriefcaseFiles = bool.Parse((string)k.GetValue(IMPORTBRIEFCASEFILES, "true"));
                    // A stored value is unboxed from the REG_DWORD that SaveSettings writes; a
                    // missing value gives the enum default CreationDate.
                    settings.nImportOrder = (Settings.ImportOrder)k.GetValue(IMPORTORDER, Settings.ImportOrder.CreationDate);
                    settings.bTruncateLongValues = bool.Parse((string)k.GetValue(TRUNCATELONGVALUES, "true"));
                    // Convert.ToInt32 accepts either a string or a DWORD, so this read works
                    // whichever kind is stored.
                    settings.lImportThreadCount = Convert.ToInt32(k.GetValue(IMPORT_THREAD_COUNT, "0"));
                    settings.bParallelMode = bool.Parse((string)k.GetValue(PARALLEL_MODE, "true"));

                    // OCR settings
                    settings.DccOcrSettings.Ocr_Language = (string)k.GetValue(OCRLANGUAGE, "English");
                    settings.DccOcrSettings.Ocr_Decolumnize = bool.Parse((string)k.GetValue(OCRDECOLUMNIZE, "true"));
                    settings.DccOcrSettings.Ocr_RotateImage = bool.Parse((string)k.GetValue(OCRCLEANUPROTATE, "false"));
                    settings.exceptionFolder = (string)k.GetValue(EXCEPTIONFOLDER, "");
                    settings.DccOcrSettings.Ocr_Optimization = Convert.ToInt32(k.GetValue(OCRPRIORITY, 1));

                    // Convert.ToBoolean accepts the "True"/"False" strings that SaveSettings
                    // writes, and it also accepts numbers, where any non-zero value means true.
                    settings.DccOcrSettings.Ocr_PerformImageEnhancement = Convert.ToBoolean(k.GetValue(OCR_PERFORM_IMAGE_ENHANCEMENT, false));
                    settings.DccOcrSettings.Ocr_RotationType = Convert.ToInt32(k.GetValue(OCR_ROTATE_TYPE, 0));
                    settings.DccOcrSettings.Ocr_Deskew = Convert.ToBoolean(k.GetValue(OCR_DESKEW, true));
                    settings.DccOcrSettings.Ocr_Despeckle = Convert.ToBoolean(k.GetValue(OCR_DESPECKLE, true));

                    settings.DccOcrSettings.Ocr_HorizLineRemoval = Convert.ToBoolean(k.GetValue(OCR_HORIZLINEREMOVAL, true));
                    settings.DccOcrSettings.Ocr_VertLineRemoval = Convert.ToBoolean(k.GetValue(OCR_VERTLINEREMOVAL, true));
                    settings.DccOcrSettings.Ocr_LineRemovalCharProtection = Convert.ToInt32(k.GetValue(OCR_LINEREMOVALCHARPROTECTION, 0));
                    settings.DccOcrSettings.Ocr_SpeckleSize = Convert.ToInt32(k.GetValue(OCR_DESPECKLE_SIZE, 2));

                    settings.DccOcrSettings.ImportModifiedImage = Convert.ToBoolean(k.GetValue(OCR_IMPORT_MODIFIED_IMAGE, false));
                    settings.DccOcrSettings.SchedulerName = (string)k.GetValue(DCC_SCHEDULER, "");
                    settings.DccOcrSettings.PortNumber = Convert.ToInt32(k.GetValue(DCC_SCHEDULER_PORT, 8108));
                    settings.UseDccOcr = Convert.ToBoolean(k.GetValue(DCC_ENABLED, false));
                    settings.DccOCRTimeout = Convert.ToInt32(k.GetValue(DCC_OCR_TIMEOUT, 300));

                    // SaveSettings does not write the three DCC job values, so they change only
                    // when set directly in the registry.
                    settings.DccJobSubmitPeriod = Convert.ToInt32(k.GetValue("DccJobSubmitPeriod", 60));
                    // Values that are not positive fall back to the default; for example, a stored
                    // 0 or -5 becomes 60. The batch size and queue size below follow the same rule
                    // with 10 and 600.
                    if (settings.DccJobSubmitPeriod <= 0)
                    {
                        settings.DccJobSubmitPeriod = 60;
                    }

                    settings.DccJobSubmitBatchSize = Convert.ToInt32(k.GetValue("DccJobSubmitBatchSize", 10));
                    if (settings.DccJobSubmitBatchSize <= 0)
                    {
                        settings.DccJobSubmitBatchSize = 10;
                    }

                    settings.DccJobQueueSize = Convert.ToInt32(k.GetValue("DccJobQueueSize", 600));
                    if (settings.DccJobQueueSize <= 0)
                    {
                        settings.DccJobQueueSize = 600;
                    }

                    // The conversion runs only when LegacySettings is missing or true and the old
                    // OCRAutoOrient flag is true. Example: a key never saved by SaveSettings that
                    // holds OCRAutoOrient "True" gets enhancement and rotation on, with deskew,
                    // despeckle and line removal off.
                    if (Convert.ToBoolean(k.GetValue(LAGACYSETTINGS, true)) && Convert.ToBoolean(k.GetValue(OCRAUTOORIENT, false)))
                    {
                        // we need to consolidate the previous 2 OCR options and convert it to the new  OCR feature .  The 1st OCR option was just for autorotate , 2nd option was just for decolumnize
                        settings.DccOcrSettings.Ocr_PerformImageEnhancement = true;
                        // These assignments come after the individual OCR reads above, so they
                        // replace whatever those values held in the registry.
                        settings.DccOcrSettings.Ocr_RotationType = 0;
                        settings.DccOcrSettings.Ocr_RotateImage = true;
                        settings.DccOcrSettings.Ocr_Deskew = false;
                        settings.DccOcrSettings.Ocr_Despeckle = false;
                        settings.DccOcrSettings.Ocr_HorizLineRemoval = false;
                        settings.DccOcrSettings.Ocr_VertLineRemoval = false;
                    }
                }
            }
            // if there are no settings in the registry create the key
            if (bCreateKey)
            {
                // The key is created only after the read handle is closed. This needs write access
                // and throws without it. No values are written, so the next load again returns the
                // Settings defaults.
                using (_ = Registry.LocalMachine.CreateSubKey(strSettingsKey))
                {
                }
            }
            return settings;
        }

        /// <summary>
        ///  Save total emails count to registry
        /// </summary>
        /// <param name="strCount"> count of emails, range:0-2147483647 </param>
        public static void SaveCount(string strCount)
        {
            // An empty string counts as 0. A null or non-numeric string makes long.Parse throw,
            // and so does a value outside the long range.
            long count = strCount == "" ? 0 : long.Parse(strCount);
            // Clamping works on the string that is stored. For example, "3000000000" becomes
            // "2147483647" and "-5" becomes "0", while an in-range input is stored exactly as
            // given.
            if (count > int.MaxValue)
            {
                strCount = int.MaxValue.ToString();
            }
            if (count <= 0)
            {
                strCount = "0";
            }

            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(strSettingsKey))
            {
                // The count is stored as REG_SZ, which is the form LoadCount can cast to string.
                k.SetValue(COUNT, strCount);
            }
        }

        /// <summary>
        /// Retrieve total email count 
        /// </summary>
        /// <returns> count as a string type or "1" if retrieval fails </returns>
        public static string LoadCount()
        {
            try
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(strSettingsKey, false))
                {
                    if (k != null)
                    {
                        // If Count is missing, the default is the int 1, and casting it to string
                        // throws InvalidCastException. The catch then returns "1". A Count stored
                        // as a DWORD takes the same path.
                        string strCount = (string)k.GetValue(COUNT, 1);
                        // TryParse checks only that the text is an integer in the long range, so a
                        // stored "-3" is returned as it is.
                        if (long.TryParse(strCount, out _))
                        {
                            return strCount;
                        }
                    }
                }
            }
            catch (Exception) { }
            return "1";
        }

        /// <summary>
        /// Save profile emails count to registry
        /// </summary>
        /// <param name="strProfileName">name of profile</param>
        ///<param name="strCount">count of emails for a given profile, range: 0-2147483647</param>
        /// <exception cref="Exception">Thrown if the profile is not created yet or if profile name is null or empty</exception>
        public static void SaveProfileCount(string strProfileName, string strCount)
        {
            // The parse only validates the count and runs before the name check, so a bad count
            // throws first. The value is stored as given, without the clamping SaveCount applies.
            _ = long.Parse(strCount);
            if (strProfileName == null || strProfileName.Trim() == "")
            {
                throw new Exception(ResMan.GetString("MustSpecifyProfileName"));
            }

            // CreateSubKey creates the profile key if it does not exist yet. A name containing
            // backslashes produces nested subkeys.
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(strIASaveKey + "\\Profiles\\" + strProfileName))
            {
                k.SetValue(COUNT, strCount);
            }
        }

        /// <summary>
        /// Retrieve total email count of profile
        /// </summary>
        /// <param name="strProfileName"> name of profile </param>
        /// <returns> count as a string type or "1" if retrieval fails</returns>
        /// <exception cref="Exception">Thrown if profile name is null or empty</exception>
        public static string LoadProfileCount(string strProfileName)
        {
            if (strProfileName == null || strProfileName.Trim() == "")
            {
                throw new Exception(ResMan.GetString("MustSpecifyProfileName"));
            }
            try
            {
                // A missing profile key gives null and falls through to "1". Errors from the open
                // or the read are also caught and end in "1".
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(strIASaveKey + "\\Profiles\\" + strProfileName, false))
                {
                    if (k != null)
                    {
                        // The int default 1 cannot be cast to string, so a missing Count reaches
                        // "1" through the catch block.
                        string strCount = (string)k.GetValue(COUNT, 1);
                        if (long.TryParse(strCount, out _))
                        {
                            return strCount;
                        }
                    }
                }
            }
            catch (Exception) { }
            return "1";
        }

        /// <summary>
        /// Deletes a profile from the system registry
        /// </summary>
        /// <param name="strProfileName">Profile name</param>
        /// <exception cref="Exception">Thrown if profile does not exist in the system registry</exception>
        public static void DeleteProfile(string strProfileName)
        {
            // The Profiles key is opened writable because the subkey is deleted through this
            // handle; the exception is raised only when the Profiles key itself is missing.
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(strIASaveKey + "\\Profiles", true))
            {
                if (k == null)
                {
                    throw new Exception(ResMan.GetString("ProfileNotExist"));
                }

                // Passing false makes a missing profile a silent no-op. RegistryKey.DeleteSubKey
                // throws InvalidOperationException if the profile key has child subkeys.
                k.DeleteSubKey(strProfileName, false);
            }
        }

        /// <summary>
        /// Copies the earlier product's settings values, column values and per-profile Count values
        /// from the 32-bit HKLM view into the current keys. It returns early when the earlier root
        /// key is missing, or when its settings key exists and the current settings already hold a
        /// non-empty MigrateRegs string. Otherwise it ends by writing that marker.
        /// </summary>
        public static void CopySettingsFromIA8()
        {
            // The source is read from the 32-bit view explicitly, while the targets use
            // Registry.LocalMachine, whose view follows the bitness of the process.
            using (RegistryKey k64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                if (k64 == null)
                {
                    return;
                }

                // This handle only tests whether the earlier product's root key exists, and it is
                // disposed right after the check.
                using (RegistryKey ia8 = k64.OpenSubKey(strIA8SaveKey))
                {
                    if (ia8 == null)
                    {
                        return;
                    }
                }

                using (RegistryKey ia8Settings = k64.OpenSubKey(strOldSettingsKey))
                {
                    if (ia8Settings != null)
                    {
                        // migration already complete
                        using (RegistryKey current = Registry.LocalMachine.OpenSubKey(strSettingsKey))
                        {
                            // A MigrateRegs value stored as something other than a string becomes
                            // null through "as string" and counts as not migrated. This early
                            // return also skips the column and profile copies below.
                            if (current != null && !string.IsNullOrEmpty(current.GetValue(MIGRATEREGS, "") as string))
                            {
                                return;
                            }
                        }

                        using (RegistryKey iaSettings = Registry.LocalMachine.CreateSubKey(strSettingsKey))
                        {
                            foreach (string valueName in ia8Settings.GetValueNames())
                            {
                                // Each value is copied with its original kind, so DWORD and string
                                // values keep the form that LoadSettings expects for them.
                                iaSettings.SetValue(valueName, ia8Settings.GetValue(valueName), ia8Settings.GetValueKind(valueName));
                            }
                        }
                    }
                }

                // The current Columns key is created even when the source has no Columns key, in
                // which case it stays empty.
                using (RegistryKey current = Registry.LocalMachine.CreateSubKey(strIASaveKey + "\\Columns"))
                using (RegistryKey ia8Columns = k64.OpenSubKey(strIA8SaveKey + "\\Columns"))
                {
                    if (ia8Columns != null)
                    {
                        foreach (string valueName in ia8Columns.GetValueNames())
                        {
                            current.SetValue(valueName, ia8Columns.GetValue(valueName), ia8Columns.GetValueKind(valueName));
                        }
                    }
                }

                using (RegistryKey current = Registry.LocalMachine.CreateSubKey(strIASaveKey + "\\Profiles"))
                using (RegistryKey ia8Profiles = k64.OpenSubKey(strProfilesKey))
                {
                    if (ia8Profiles != null)
                    {
                        // One target key is created for each source profile subkey, even if it
                        // ends up holding no copied values.
                        foreach (string profileName in ia8Profiles.GetSubKeyNames())
                        {
                            using (RegistryKey subKey = ia8Profiles.OpenSubKey(profileName, false))
                            using (RegistryKey newKey = current.CreateSubKey(profileName))
                            {
                                foreach (string valueName in subKey.GetValueNames())
                                {
                                    // Only the Count value is copied, matched without regard to
                                    // case, so "count" also matches. Other profile values are not
                                    // copied here.
                                    if (string.Compare(COUNT, valueName, true) == 0)
                                    {
                                        newKey.SetValue(valueName, subKey.GetValue(valueName), subKey.GetValueKind(valueName));
                                    }
                                }
                            }
                        }
                    }
                }
                using (RegistryKey ia = Registry.LocalMachine.CreateSubKey(strSettingsKey))
                {
                    // When the earlier settings key exists, this marker makes later calls return
                    // at the check above. Without that key the check is never reached, so columns
                    // and profile counts are copied again on each call.
                    ia.SetValue(MIGRATEREGS, "true", RegistryValueKind.String);
                }
            }
        }
    }
}
