using System.ServiceModel;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Service for interacting with import profiles.
    /// </summary>
    [ServiceContract]
    public interface IChangeProfileService
    {
        /// <summary>
        /// Update profile in the specified path with a new path of the same profile.
        /// </summary>
        /// <param name="existingProfilePath">The path of the current profile to be updated.</param>
        /// <param name="newProfilePath">The path of the new profile to update with.</param>
        [OperationContract]
        string UpdatedProfile(string existingProfilePath, string newProfilePath);
    }
}
