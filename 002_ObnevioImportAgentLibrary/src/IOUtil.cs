using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Static utility class for Import Agent
    /// This mostly supports converting tokens to the appropriate filename form
    /// </summary>
    public static class IOUtil
    {
        /// <summary>
        /// Gets the common/local app data folder
        /// </summary>
        /// <returns></returns>
        public static string GetIAAllUserFolder()
        {
            // Shared per-machine folder, e.g. under ProgramData, so every user sees the same
            // files.
            string allUserFolder = LongPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obnevio", "ImportAgent");
            return allUserFolder;
        }

        /// <summary>
        /// Converts an input file name into a legal file name.
        /// When there is a conflict, appends a number at the end to make the file name unique
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetValidFileName(string folder, string name, string extension)
        {
            string fullFilename = GetValidFileName(folder, name);
            // Extensions are accepted with or without a leading dot, e.g. "pdf" and ".pdf" both
            // give "name.pdf".
            if (extension.StartsWith("."))
            {
                return fullFilename + extension;
            }
            else
            {
                return fullFilename + "." + extension;
            }
        }

        /// <summary>
        /// Converts an input file name into a legal file name.
        /// When there is a conflict, appends a number at the end to make the file name unique
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetValidFileName(string folder, string name)
        {
            // An empty folder gives an empty result without checking the name.
            if (!string.IsNullOrEmpty(folder))
            {
                foreach (char invalidChar in LongPath.GetInvalidFileNameChars())
                {
                    string temp = new string(invalidChar, 1);
                    name = name.Replace(temp, string.Empty);

                }

                if (string.IsNullOrEmpty(name))
                {
                    name = "Untitled";
                }

                // Cut to 64 characters before the uniqueness check, so the " (n)" suffix can push
                // the name past 64.
                if (name.Length > 64)
                {
                    name = name.Substring(0, 64);
                }

                if (LongDirectory.Exists(folder))
                {
                    List<string> existingFileNames = new List<string>();
                    string[] existingFiles = LongDirectory.GetFiles(folder);
                    foreach (string file in existingFiles)
                    {
                        // Files are matched by name without extension, ignoring case, so
                        // "Report.pdf" blocks "report" for any extension.
                        string filename = LongPath.GetFileNameWithoutExtension(file);
                        existingFileNames.Add(filename.ToLowerInvariant());
                    }

                    int counter = 1;
                    string newName = name;
                    // The first clash gives "name (2)", then "name (3)" and so on; the check is a
                    // snapshot of the folder at this moment.
                    while (existingFileNames.Contains(newName.ToLowerInvariant()))
                    {
                        counter++;
                        newName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", name, counter);
                    }

                    return LongPath.Combine(folder, newName);
                }

                return LongPath.Combine(folder, name);

            }

            return string.Empty;
        }
    }
}
