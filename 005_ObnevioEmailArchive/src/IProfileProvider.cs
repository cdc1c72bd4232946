/*
 * Returns import profiles, either those for one id or all of them.
 */
using Obnevio.EmailArchive.Models;
using System.Collections.Generic;

namespace Obnevio.EmailArchive
{
    public interface IProfileProvider
    {
         List<ImportProfile> GetImportProfiles(string id);

        List<ImportProfile> GetAllProfiles();
    }
}
