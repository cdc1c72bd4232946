using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Prepares a list file for the list importer: a page line between STARTLIST and ENDLIST whose
    /// image path holds wildcards (* or ?) becomes one page line per matching file, in name order.
    /// A wildcard that matches no file is noted in the exception folder, with the repository folder
    /// the pages were meant for.
    /// </summary>
    public class ListProcessor
    {
        private readonly string _listFile;
        private readonly string _exceptionFolder;
        private readonly string _repFolderPath;

        public ListProcessor(string listFile, Session session, string exceptionFolder, string repFolderPathForMissingWildCardFiles)
        {
            _listFile = listFile;
            _exceptionFolder = exceptionFolder;
            _repFolderPath = repFolderPathForMissingWildCardFiles;
        }

        /// <summary>
        /// Returns the path of a new temporary file holding the expanded list; the caller deletes it.
        /// </summary>
        public string UpdateWildCardsInListFile()
        {
            string workingDir = LongPath.GetDirectoryName(_listFile);
            List<string> lines = new List<string>();
            bool inList = false;
            using (Stream stream = LongFile.OpenRead(_listFile))
            using (StreamReader reader = new StreamReader(stream, Encoding.Default, true))
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    string command = line.Trim();
                    if (command == "STARTLIST" || command == "ENDLIST")
                    {
                        inList = command == "STARTLIST";
                    }
                    else if (inList && !line.StartsWith("\"") && line.Split(',')[0].IndexOfAny(new[] { '*', '?' }) >= 0)
                    {
                        lines.AddRange(ExpandWildCards(workingDir, line));
                        continue;
                    }
                    lines.Add(line);
                }
            }

            string path = LongPath.GetTempFileName();
            File.WriteAllLines(path, lines, Encoding.UTF8);
            return path;
        }

        private IEnumerable<string> ExpandWildCards(string workingDir, string line)
        {
            int comma = line.IndexOf(',');
            string pattern = (comma < 0 ? line : line.Substring(0, comma)).Trim();
            string rest = comma < 0 ? "" : line.Substring(comma);
            int slash = pattern.LastIndexOfAny(new[] { '\\', '/' });
            string dir = slash < 0 ? workingDir : pattern.Substring(0, slash);
            if (!LongPath.IsPathRooted(dir))
            {
                dir = LongPath.Combine(workingDir, dir);
            }

            string[] files = LongDirectory.Exists(dir) ? Directory.GetFiles(dir, pattern.Substring(slash + 1)) : new string[0];
            if (files.Length == 0 && !string.IsNullOrEmpty(_exceptionFolder))
            {
                LongDirectory.CreateDirectory(_exceptionFolder);
                File.AppendAllText(LongPath.Combine(_exceptionFolder, LongPath.GetFileName(_listFile) + ".txt"),
                    string.Format("No file matches '{0}' for '{1}'{2}", pattern, _repFolderPath, Environment.NewLine));
            }
            return files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Select(f => f + rest);
        }
    }
}
