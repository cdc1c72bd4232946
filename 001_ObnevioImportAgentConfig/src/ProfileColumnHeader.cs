/*
 * Wraps a WinForms ColumnHeader in a profile column type that fixes its caption, starting width
 * and the text shown for a Profile in that column. The constructor calls GetNameFromColType for
 * the caption and picks the width, and GetSubItemText later turns one Profile into the cell text
 * for the same type. Captions and the placeholder texts for all-files, always-import and Windows
 * authentication are read through ResMan, so they follow the loaded resources. GetNameFromColType
 * is static, so a caption can be looked up without building a header, as ProfileColumnMenuItem
 * does.
 */
using System;
using System.Windows.Forms;
using Obnevio.ImportAgent.Library;
using static Obnevio.ImportAgent.Library.Resources;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// This class extends the ColumnHeader class to add support for Obnevio Profiles
    /// </summary>
    public class ProfileColumnHeader : ColumnHeader
    {
        /// <summary>
        /// The types of columns that can be used with GetSubItemText
        /// </summary>
        public enum ProfileColumnType
        {
            /// <summary>
            /// Unknown is the fallback: the constructor turns any unlisted value into it, and both
            /// switches return an empty string for it. Column settings are saved and read back as
            /// these integers, so changing a number changes which column a stored setting refers
            /// to.
            /// </summary>
            Unknown=0,
            Name=1,
            MonitoredDirectory=2,
            MonitorSubdirectories=3,
            FileFilter=4,
            Schedule=5,
            Server=6,
            Repository=7,
            Username=8,
            DocumentName=9,
            ParentFolder=10,
            AltParentFolder=11,
            Volume=12,
            Tags=13,
            Template=14,
            Fields=15,
            FailureDirectory=16,
            SuccessDirectory=17,
            ProfileDisabled=18
        };

        // Type of column
        public ProfileColumnType ColType;

        /// <summary>
        /// Creates a ProfileColumnHeader as the specified type
        /// </summary>
        /// <param name="ColType">ColType to use</param>
        public ProfileColumnHeader(ProfileColumnType ColType)
        {
            // The field is set first because the switch below may overwrite it with Unknown.
            this.ColType=ColType;
            // The caption comes from the parameter, so a value outside the enum gets an empty
            // caption even though ColType is later reset.
            Text=GetNameFromColType(this.ColType);
            
            // The starting width depends on how long the column's text usually is, for example 300
            // for Schedule and 50 for MonitorSubdirectories; a caller may set Width again
            // afterwards.
            switch(this.ColType)
            {
                case ProfileColumnType.Name:
                    this.Width=100;
                    break;
                case ProfileColumnType.MonitoredDirectory:
                    this.Width=250;
                    break;
                case ProfileColumnType.MonitorSubdirectories:
                    this.Width=50;
                    break;
                case ProfileColumnType.FileFilter:
                    this.Width=200;
                    break;
                case ProfileColumnType.Schedule:
                    this.Width=300;
                    break;
                case ProfileColumnType.Server:
                    this.Width=100;
                    break;
                case ProfileColumnType.Repository:
                    this.Width=100;
                    break;
                case ProfileColumnType.Username:
                    this.Width=100;
                    break;
                case ProfileColumnType.DocumentName:
                    this.Width=100;
                    break;
                case ProfileColumnType.ParentFolder:
                    this.Width=200;
                    break;
                case ProfileColumnType.AltParentFolder:
                    this.Width=200;
                    break;
                case ProfileColumnType.Volume:
                    this.Width=100;
                    break;
                case ProfileColumnType.Tags:
                    this.Width=150;
                    break;
                case ProfileColumnType.Template:
                    this.Width=100;
                    break;
                case ProfileColumnType.Fields:
                    this.Width=300;
                    break;
                case ProfileColumnType.FailureDirectory:
                    this.Width=250;
                    break;
                case ProfileColumnType.SuccessDirectory:
                    this.Width=250;
                    break;
                case ProfileColumnType.ProfileDisabled:
                    this.Width=100;
                    break;
                default:
                    // This branch is reached by Unknown and by any cast integer outside the enum,
                    // such as 99. Width keeps the ColumnHeader default, and ColType becomes
                    // Unknown, so GetSubItemText shows an empty cell.
                    this.ColType=ProfileColumnType.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Returns the profile's subitem text associated with this column
        /// </summary>
        /// <param name="profile">Profile which contains the text desired by this ColumnHeader</param>
        /// <returns>The specified text</returns>
        public string GetSubItemText(Profile profile)
        {
            // Every case except the default reads a member of profile, so a null profile throws a
            // NullReferenceException for any known column.
            switch(this.ColType)
            {
                case ProfileColumnType.Name:
                    return profile.ProfileName;
                case ProfileColumnType.MonitoredDirectory:
                    return profile.strMonitoredDirectory;
                case ProfileColumnType.MonitorSubdirectories:
                    // Boolean ToString gives "True" or "False", which are not localized.
                    return profile.bMonitorSubDirectories.ToString();
                case ProfileColumnType.FileFilter:
                {
                    // When the profile accepts all files, the localized AllFiles text is shown and
                    // scFilter is not consulted.
                    if(profile.bAllFiles)
                        return ResMan.GetString("AllFiles");
                    else
                        return profile.scFilter.ToString();
                }
                case ProfileColumnType.Schedule:
                {
                    // Import-always profiles show the localized ImportAlways text instead of the
                    // schedule's own text.
                    if(profile.bImportAlways)
                        return ResMan.GetString("ImportAlways");
                    else
                        return profile.schedule.ToString();
                }
                case ProfileColumnType.Server:
                    return profile.strServer;
                case ProfileColumnType.Repository:
                    return profile.strRepository;
                case ProfileColumnType.Username:
                    // An empty username is shown as the localized WindowsAuth text; any other
                    // value, including null, is returned as it is.
                    if(profile.strUsername == "")
                        return ResMan.GetString("WindowsAuth");
                    else
                        return profile.strUsername;
                case ProfileColumnType.DocumentName:
                    return profile.strNamingConvention;
                case ProfileColumnType.ParentFolder:
                    return profile.strLfFolder;
                case ProfileColumnType.AltParentFolder:
                    return profile.strAltLfFolder;
                case ProfileColumnType.Volume:
                    return profile.strVolume;
                case ProfileColumnType.Tags:
                    // Tags and Fields (below) are shown through their own ToString, so the cell
                    // text depends on how those collections format themselves.
                    return profile.ldTags.ToString();
                case ProfileColumnType.Template:
                    return profile.strTemplate;
                case ProfileColumnType.Fields:
                    return profile.ldFields.ToString();
                case ProfileColumnType.FailureDirectory:
                    return profile.strFailedDirectory;
                case ProfileColumnType.SuccessDirectory:
                    return profile.strSuccessDirectory;
                case ProfileColumnType.ProfileDisabled:
                    // The column reports that a profile is disabled, so bEnabled is inverted: an
                    // enabled profile shows "False".
                    return (!profile.bEnabled).ToString();
                default:
                    // Unknown columns give an empty cell.
                    return "";                
            }
        }

        /// <summary>
        /// String of ColumnHeader.Text
        /// </summary>
        /// <returns>ColumnHeader.Text</returns>
        public override string ToString()
        {
            // Returning the caption lets the header show its localized name wherever it is
            // displayed as an object, such as in a list or combo box.
            return this.Text;
        }

        /// <summary>
        /// Static helper function to return the resource string ID from a ProfileColumnType
        /// </summary>
        /// <param name="colType">ProfileColumnType to return the name of</param>
        /// <returns>The name of the type</returns>
        public static string GetNameFromColType(ProfileColumnType colType)
        {
            // Each resource key is "ProfileColumn" followed by the enum member name, for example
            // ProfileColumnSchedule for Schedule. Unknown and values outside the enum return an
            // empty string and no resource is read.
            switch(colType)
            {
                case ProfileColumnType.Name:
                    return ResMan.GetString("ProfileColumnName");
                case ProfileColumnType.MonitoredDirectory:
                    return ResMan.GetString("ProfileColumnMonitoredDirectory");
                case ProfileColumnType.MonitorSubdirectories:
                    return ResMan.GetString("ProfileColumnMonitorSubdirectories");
                case ProfileColumnType.FileFilter:
                    return ResMan.GetString("ProfileColumnFileFilter");
                case ProfileColumnType.Schedule:
                    return ResMan.GetString("ProfileColumnSchedule");
                case ProfileColumnType.Server:
                    return ResMan.GetString("ProfileColumnServer");
                case ProfileColumnType.Repository:
                    return ResMan.GetString("ProfileColumnRepository");
                case ProfileColumnType.Username:
                    return ResMan.GetString("ProfileColumnUsername");
                case ProfileColumnType.DocumentName:
                    return ResMan.GetString("ProfileColumnDocumentName");
                case ProfileColumnType.ParentFolder:
                    return ResMan.GetString("ProfileColumnParentFolder");
                case ProfileColumnType.AltParentFolder:
                    return ResMan.GetString("ProfileColumnAltParentFolder");
                case ProfileColumnType.Volume:
                    return ResMan.GetString("ProfileColumnVolume");
                case ProfileColumnType.Tags:
                    return ResMan.GetString("ProfileColumnTags");
                case ProfileColumnType.Template:
                    return ResMan.GetString("ProfileColumnTemplate");
                case ProfileColumnType.Fields:
                    return ResMan.GetString("ProfileColumnFields");
                case ProfileColumnType.FailureDirectory:
                    return ResMan.GetString("ProfileColumnFailureDirectory");
                case ProfileColumnType.SuccessDirectory:
                    return ResMan.GetString("ProfileColumnSuccessDirectory");
                case ProfileColumnType.ProfileDisabled:
                    return ResMan.GetString("ProfileColumnProfileDisabled");
                default:
                    return "";
            }
        }
    }
}
