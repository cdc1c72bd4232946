/*
 * Holds the import options as public fields with defaults, fills default text and image extension
 * lists, and converts extension lists to and from comma-separated text. Save passes the whole
 * object to Persistence.SaveSettings and returns its result.
 */
using System;
using System.Collections.Specialized;

namespace Obnevio.ImportAgent.Library
{
    public class Settings
    {
        public enum ImportOrder
        {
            CreationDate,
            ModifiedDate,
            Alphabetical,
        }

        public bool bImportXmlFiles = false;
        public ImportOrder nImportOrder = ImportOrder.CreationDate;
        public long lInterval = 10;
        public long lMinimumAge = 30;
        public StringCollection scTextExtensions = new StringCollection();
        public StringCollection scImageExtensions = new StringCollection();
        public bool bImportListFiles = true;
        public bool bImportBriefcaseFiles = true;
        public bool bTruncateLongValues = true;
        public string exceptionFolder = "";
        public bool UseDccOcr = false;
        public int DccOCRTimeout = 300;
        public int DccJobSubmitPeriod = 60;
        public int DccJobSubmitBatchSize = 10;
        public int DccJobQueueSize = 600;
        public bool bParallelMode = true;
        public int lImportThreadCount = 0;
        public DCCOcrSettings DccOcrSettings = new DCCOcrSettings();

        /// <summary>
        /// Extensions are stored without a leading dot, the same form ParseExtensionsString
        /// produces.
        /// </summary>
        public Settings()
        {
            scTextExtensions.Add("txt");
            scImageExtensions.Add("tiff");
            scImageExtensions.Add("jpeg");
            scImageExtensions.Add("tif");
            scImageExtensions.Add("bmp");
            scImageExtensions.Add("jpg");
            scImageExtensions.Add("gif");
            scImageExtensions.Add("pcx");
        }

        public bool Save()
        {
            return Persistence.SaveSettings(this);
        }

        /// <summary>
        /// Splits on commas, trims spaces and dots and drops empty pieces, so " .txt, pdf,,.doc "
        /// gives txt, pdf and doc. A null string gives an empty collection.
        /// </summary>
        public static StringCollection ParseExtensionsString(string s)
        {
            StringCollection retVal = new StringCollection();

            if (s != null)
            {
                while (s.Length > 0)
                {
                    string ext = "";
                    int delim = s.IndexOf(",");
                    if (delim >= 0)
                    {
                        ext = s.Substring(0, delim);
                        s = s.Remove(0, delim + 1);
                    }
                    else
                    {
                        ext = s;
                        s = "";
                    }

                    ext = ext.Trim();
                    // Removes dots from both ends only, so ".tar.gz" becomes "tar.gz".
                    ext = ext.Trim('.');

                    if (ext.Length > 0)
                    {
                        retVal.Add(ext);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Each extension is followed by ", ", so txt and pdf give "txt, pdf, ".
        /// ParseExtensionsString skips the empty trailing piece, so the text reads back to the same
        /// list.
        /// </summary>
        public static string GetExtensionsString(StringCollection scExtensions)
        {
            string retVal = "";
            foreach (string ext in scExtensions)
            {
                retVal += string.Format("{0}, ", ext);
            }
            return retVal;
        }
    }
}
