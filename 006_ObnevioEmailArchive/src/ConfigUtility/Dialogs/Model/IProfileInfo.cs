namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    using Obnevio.EmailArchive.Models;
    using System.Collections.Generic;

    /// <summary>
    /// An interface that contains an import profile and the related information.
    /// </summary>
    public interface IProfileInfo
    {
        /// <summary>
        /// Gets or sets the Email import profile.
        /// </summary>
        /// <value>
        /// The Email import profile.
        /// </value>
        ImportProfile Profile { get; set; }

        /// <summary>
        /// Gets or sets the repo information provider.
        /// </summary>
        /// <value>
        /// The repo information provider.
        /// </value>
        RepositoryInfoProvider RepoInfoProvider { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is existing profile.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is existing profile; otherwise, <c>false</c>.
        /// </value>
        bool IsExistingProfile { get; }
    }

    /// <summary>
    /// An interface that refers to a collection of import profiles. 
    /// </summary>
    public interface IProfilesInfo
    {
        /// <summary>
        /// Gets the email import profiles.
        /// </summary>
        /// <value>
        /// The email import profiles.
        /// </value>
        ICollection<ImportProfile> Profiles { get; }
    }
}
