/*
 * Picks the ExecuteProfileFile subclass that will process a file by testing the file's extension
 * against settings and profile flags in a fixed order, and returns the first match. Image and text
 * extensions come from configurable lists in the settings. List, XML and briefcase files are
 * recognised only when their import flag is enabled. MSG and EML files are recognised with no
 * flag, and anything else becomes a generic ExecuteProfileElectFile.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Stateless factory; every member is static.
    /// </summary>
    public class ExecuteProfileFileFactory
    {
        /// <summary>
        /// Create a ExecuteProfileFile object for a file
        /// </summary>
        /// <param name="eProfile">The executing profile for the file.</param>
        /// <param name="profile">The profile that the file will execute.</param>
        /// <param name="file">The file to execute.</param>
        /// <returns>A ExecuteProfileFile object</returns>
        public static ExecuteProfileFile Create(
                                        ExecuteProfile eProfile,
                                        Library.Profile profile,
                                        ISettingProvider settingProvider,
                                        Library.LongFileInfo file)
        {
            // Settings are fetched once and shared by all the checks below.
            Library.Settings settings = settingProvider.GetSettings();

            // Order decides conflicts: an extension placed in the image or text list wins over
            // every later check, so adding "eml" to the image list would import EML files as
            // images.
            if (IsImageFile(file, settings))
                return new ExecuteProfileImageFile(eProfile, profile, settingProvider, file);
            else if (IsTextFile(file, settings))
                return new ExecuteProfileTextFile(eProfile, profile, settingProvider, file);
            else if (IsBriefcaseFile(file, settings, profile))
                return new ExecuteProfileBriefcaseFile(eProfile, profile, settingProvider, file);
            else if (IsListFile(file, settings, profile))
                return new ExecuteProfileLstFile(eProfile, profile, settingProvider, file);
            else if (IsXmlFile(file, settings, profile))
                return new ExecuteProfileXmlFile(eProfile, profile, settingProvider, file);
            else if (IsMsgFile(file))
                return new ExecuteProfileMsgFile(eProfile, profile, settingProvider, file);
            else if (IsEmlFile(file))
                return new ExecuteProfileEmlFile(eProfile, profile, settingProvider, file);
            else
                return new ExecuteProfileElectFile(eProfile, profile, settingProvider, file);
        }

        /// <summary>
        /// Normalises the extension by lowercasing it and dropping one leading dot, so "Scan.TIF"
        /// gives "tif", then compares it with each configured entry lowercased; an entry written as
        /// ".tif" would not match.
        /// </summary>
        private static bool IsImageFile(Library.LongFileInfo fi, Library.Settings settings)
        {
            string extension = fi.Extension;

            extension = extension.ToLower();
            if (extension != null && extension.Length > 0 && extension[0] == '.')
                extension = extension.Remove(0, 1);

            foreach (string extensionEntry in settings.scImageExtensions)
            {
                if (extensionEntry.ToLower().CompareTo(extension) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same normalisation and comparison as IsImageFile, but against the text extension list.
        /// </summary>
        private static bool IsTextFile(Library.LongFileInfo fi, Library.Settings settings)
        {
            string extension = fi.Extension;

            extension = extension.ToLower();
            if (extension != null && extension.Length > 0 && extension[0] == '.')
                extension = extension.Remove(0, 1);
            foreach (string extensionEntry in settings.scTextExtensions)
            {
                if (extensionEntry.ToLower().CompareTo(extension) == 0)
                    return true;
            }

            return false;
        }

        private static bool IsListFile(Library.LongFileInfo fi, Library.Settings settings, Library.Profile profile)
        {
            // The profile's own import flags apply only when bUseLocalObnevioFilesSettings is
            // set; otherwise the global settings decide, and the profile flags are ignored.
            if (((profile.bUseLocalObnevioFilesSettings == false) && (settings.bImportListFiles == true)) ||
                ((profile.bUseLocalObnevioFilesSettings == true) && (profile.bImportListFiles == true)))
            {
                if (fi.Extension.ToLower() == ".lst")
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        private static bool IsXmlFile(Library.LongFileInfo fi, Library.Settings settings, Library.Profile profile)
        {
            // Same choice between the global flag and the profile flag as IsListFile. When the
            // flag is off, the file falls through to the MSG and EML checks and ends up as an
            // ElectFile. With XML import enabled, "Data.LSTX" is treated as an XML file, because
            // the list check matches only ".lst" exactly.
            if (((profile.bUseLocalObnevioFilesSettings == false) && (settings.bImportXmlFiles == true)) ||
                ((profile.bUseLocalObnevioFilesSettings == true) && (profile.bImportXmlFiles == true)))
            {
                string extension = fi.Extension;
                switch (extension.ToLower())
                {
                    case ".xml":
                        return true;
                    case ".lstx":
                        return true;
                    default:
                        return false;
                }
            }
            else
                return false;
        }

        private static bool IsBriefcaseFile(Library.LongFileInfo fi, Library.Settings settings, Library.Profile profile)
        {
            if (((profile.bUseLocalObnevioFilesSettings == false) && (settings.bImportBriefcaseFiles == true)) ||
                ((profile.bUseLocalObnevioFilesSettings == true) && (profile.bImportBriefcaseFiles == true)))
            {
                // Briefcase files are identified solely by the ".lfb" extension, compared after
                // lowercasing.
                if (fi.Extension.ToLower() == ".lfb")
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        private static bool IsMsgFile(Library.LongFileInfo fi)
        {
            // Unlike the checks above, the MSG and EML tests compare the extension with its dot,
            // ordinally and case-insensitively, and depend on no setting.
            return (string.Compare(fi.Extension, ".msg", StringComparison.OrdinalIgnoreCase) == 0);
        }

        private static bool IsEmlFile(Library.LongFileInfo fi)
        {
            return (string.Compare(fi.Extension, ".eml", StringComparison.OrdinalIgnoreCase) == 0);
        }
    }
}
