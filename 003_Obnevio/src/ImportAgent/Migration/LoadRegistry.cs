/*
 * Reads Import Agent 8 profiles from the local machine registry for migration. GetProfileNames
 * lists the subkeys under the profiles key, and LoadProfile opens one subkey by name and copies
 * each value into a new Profile object, using a default when a value is missing. Stored passwords
 * pass through LegacyDecryptor. Parse and cast errors are not caught here and go up to the caller.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Obnevio.ImportAgent.Library;
using Microsoft.Win32;
using static Obnevio.ImportAgent.Library.Resources;

namespace Obnevio.ImportAgent.Migration
{
    class LoadRegistry
    {
        /// <summary>
        /// Returns an empty list, not null, when the profiles key does not exist.
        /// </summary>
        public static List<string> GetProfileNames()
        {
            var profileNames = new List<string>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Obnevio\\Import Agent 8\\Profiles"))
            {
                if (key == null) return profileNames;
                profileNames.AddRange(key.GetSubKeyNames());
            }
            return profileNames;
        }

        /// <summary>
        /// Throws when the name is null, blank or has no matching subkey; the messages come from
        /// the ResMan resources.
        /// </summary>
        public static Profile LoadProfile(string strProfileName)
        {
            if (strProfileName == null || strProfileName.Trim() == "")
                throw new Exception(ResMan.GetString("MustSpecifyProfileName"));

            Profile prf = new Profile();

            // The key is opened read-only (false), so loading never changes the registry.
            using (RegistryKey profileKey = Registry.LocalMachine.OpenSubKey("Software\\Obnevio\\Import Agent 8\\Profiles\\" + strProfileName, false))
            {
                if (profileKey == null)
                    throw new Exception(ResMan.GetString("ProfileNotExist"));

                // The profile is marked as existing, with no original name, since it comes from a
                // stored key rather than a rename.
                prf.m_bIsNewProfile = false;
                prf.m_strProfileName = strProfileName;
                prf.m_strOriginalProfileName = "";

                prf.strMonitoredDirectory = (string)(profileKey.GetValue("MonitoredDirectory", ""));
                // Boolean settings are stored as strings. The cast throws if a value has another
                // registry type, and Boolean.Parse accepts only "true" or "false" in any case, so
                // a value such as "1" throws FormatException.
                prf.bMonitorSubDirectories = Boolean.Parse((string)(profileKey.GetValue("MonitorSubdirectories", "false")));
                prf.strFailedDirectory = (string)(profileKey.GetValue("FailedDirectory", ""));
                prf.strSuccessDirectory = (string)(profileKey.GetValue("SuccessDirectory", ""));
                prf.bAllFiles = Boolean.Parse((string)(profileKey.GetValue("AllFiles", "true")));
                // The filter list, fields, tags and schedule are each stored as one string and
                // rebuilt by their type's own Parse method.
                prf.scFilter = CustomStringCollection.Parse((string)(profileKey.GetValue("Filters", "")));

                prf.strAccountId = (string)(profileKey.GetValue("CloudAccountId", ""));

                prf.strServer = (string)(profileKey.GetValue("Server", ""));
                prf.strRepository = (string)(profileKey.GetValue("Repository", ""));
                prf.bUseSSL = Boolean.Parse((string)(profileKey.GetValue("UseSSL", "false")));
                prf.strUsername = (string)(profileKey.GetValue("Username", ""));

                // A missing or empty password leaves strPassword at its default; a value that
                // fails to decrypt becomes an empty string rather than an error.
                string raw = (string)(profileKey.GetValue("Password", ""));
                if (raw != String.Empty)
                {
                    prf.strPassword = DecryptText(raw);
                }

                prf.strNamingConvention = (string)(profileKey.GetValue("DocName", ""));
                prf.strLfFolder = (string)(profileKey.GetValue("DocFolder", ""));
                prf.strAltLfFolder = (string)(profileKey.GetValue("DocAltFolder", ""));
                prf.strVolume = (string)(profileKey.GetValue("DocVolume", ""));
                prf.strTemplate = (string)(profileKey.GetValue("DocTemplate", ""));

                prf.ldFields = FieldListDictionary.Parse((string)(profileKey.GetValue("DocFields", "")));
                prf.ldTags = TagListDictionary.Parse((string)(profileKey.GetValue("DocTags", "")));

                // Enum settings are read as boxed values with an int default of 0, so the stored
                // value must be a DWORD; a string value makes the unboxing cast throw
                // InvalidCastException.
                prf.nDocHandling = (DocHandling)(profileKey.GetValue("DocHandling", 0));
                prf.nEDocHandling = (EDocHandling)(profileKey.GetValue("EDocHandling", 0));
                prf.nCollisionHandling = (CollisionHandling)(profileKey.GetValue("CollisionHandling", 0));
                prf.nFolderHandling = (FolderHandling)(profileKey.GetValue("FolderHandling", 0));
                // Deleting empty subfolders is not read from the registry and is always turned off
                // for migrated profiles.
                prf.bDeleteEmptySubFolders = false;

                prf.bImportAlways = Boolean.Parse((string)(profileKey.GetValue("ImportAlways", "true")));
                prf.bEnabled = Boolean.Parse((string)(profileKey.GetValue("Enabled", "true")));
                prf.bOCRImages = Boolean.Parse((string)(profileKey.GetValue("OCRImages", "true")));
                prf.bIndexText = Boolean.Parse((string)(profileKey.GetValue("IndexText", "true")));
                prf.bSplitTextFiles = Boolean.Parse((string)(profileKey.GetValue("SplitTextFiles", "false")));
                // Numeric settings such as lines per page (default "60") and PDF resolution
                // (default "300") are stored as strings and parsed as Int64, so a non-numeric
                // value throws.
                prf.nLinesPerPage = Int64.Parse((string)(profileKey.GetValue("LinesPerPage", "60")));
                prf.schedule = Schedule.Parse((string)(profileKey.GetValue("Schedule", "")));

                prf.exceptionFolder = (string)(profileKey.GetValue("ExceptionFolder", ""));

                prf.bGeneratePDFPages = Boolean.Parse((string)(profileKey.GetValue("GeneratePdfImages", "false")));
                prf.bPreseverPDFAnnotation = Boolean.Parse((string)(profileKey.GetValue("PreservePdfAnnotation", "true")));
                prf.bKeepOriginalPDF = Boolean.Parse((string)(profileKey.GetValue("KeepOriginalPdf", "true")));
                prf.bUseCustomDPI = Boolean.Parse((string)(profileKey.GetValue("SetPdfImageDpi", "false")));
                prf.bImportMonoChromeImage = Boolean.Parse((string)(profileKey.GetValue("ImportMonochromeImage", "false")));
                prf.bIgnoreNativeText = Boolean.Parse((string)(profileKey.GetValue("IgnoreNativeText", "false")));
                prf.nPDFImageDPI = Int64.Parse((string)(profileKey.GetValue("PdfImportResolution", "300")));
            }

            // Fast text generation has no registry value of its own and takes the value of the OCR
            // setting after the key is closed.
            prf.bFastGenerateText = prf.bOCRImages;

            return prf;
        }

        private static string DecryptText(string strText)
        {
            return LegacyDecryptor.DecryptText(strText);
        }
    }
}
