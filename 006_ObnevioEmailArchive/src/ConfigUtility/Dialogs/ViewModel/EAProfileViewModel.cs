using Obnevio.EmailArchive.Models;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <summary>
    /// A wrapper for <see cref=" Model.ImportProfile"/>
    /// </summary>
    public class EAProfileViewModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EAProfileViewModel() 
        {
            // Starts with an empty profile, so ID and Address have something to read before one is
            // assigned.
            Profile = new ImportProfile();
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public EAProfileViewModel(ImportProfile profile)
        {
            Profile = profile;
        }

        /// <summary>
        /// A flag indicates if this profile is selected on the main window
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// True if this profile has no error
        /// </summary>
        public bool Valid
        {
            get
            {
                // A null or empty Error counts as valid. Setting Error makes IDToolTip show it
                // instead of the ID.
                return string.IsNullOrEmpty(Error);
            }
        }

        /// <summary>
        /// Profile ID is alway unique and equal to the profile's file name that
        /// is serialized to this profile
        /// </summary>
        public string ID
        {
            // The file name is derived from this ID but can differ. It is cut to 200 characters,
            // stripped of invalid characters, and may get a suffix such as " (2)".
            get
            {
                return Profile.ID;
            }
        }

        /// <summary>
        /// Tooltip for the profile ID: the error if the profile is not valid, otherwise the ID
        /// </summary>
        public string IDToolTip
        {
            get
            {
                if (!Valid)
                {
                    return Error;
                }
                return ID;
            }
        }

        /// <summary>
        /// Error found in this profile
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Address used by this profile
        /// </summary>
        public string Address
        {
            get
            {
                return Profile.Address;
            }
        }

        /// <summary>
        /// Profile that represents data that is serialized into a ProfileFilePath
        /// </summary>
        public ImportProfile Profile { get; set; }

        /// <summary>
        /// File path to the <see cref="Profile"/>
        /// </summary>
        public string FilePath { get; set; }
    }
}
