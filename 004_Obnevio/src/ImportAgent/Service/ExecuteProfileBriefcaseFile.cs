/*
 * Imports one briefcase file into a repository folder on a worker thread. ImportFile borrows the
 * profile's shared session from ExecuteProfile, then resolves or creates the destination folder.
 * It then drives a BriefcaseImporter, which pulls the file's bytes by issuing write, seek, tell,
 * template-matching and wait requests. Each request is answered from an open file stream until the
 * importer reports it is done.
 */
using System;
using System.IO;

using Obnevio.ImportAgent.Library;
using Obnevio.ImportAgent.Logging;
using Obnevio.RepositoryAccess;

namespace Obnevio.ImportAgent.Service
{
    public sealed class ExecuteProfileBriefcaseFile : ExecuteProfileFile
    {
        public ExecuteProfileBriefcaseFile(ExecuteProfile eProfile, Profile profile, ISettingProvider settingProvider, LongFileInfo file)
            : base(eProfile, profile, settingProvider, file)
        { }
        
        /// <summary>
        /// This is called by worker threads to import the briefcase file into the repository.
        /// </summary>
        public override bool ImportFile(ExecutionContext context)
        {
            Session session; bool ret;
            // Without a session the file is not imported and false is returned. After a failed
            // login, ExecuteProfile stops trying to log in again for the rest of the round.
            if (!_eProfile.TryGetSession(_profile, out session, out ret))
                return false;

            IIATokenSubstituteContext tokenSubstituteContext = _tokenSubstituteContext;
            LongFileInfo file = _file;
            Profile profile = _profile;

            string strFolder = GetFolderName(session, profile, tokenSubstituteContext);

            // The folder is first looked up without creating it. CreateIfNotExist and
            // AlternateFolder both retry with creation allowed and throw if that still yields
            // nothing. Any other handling value leaves the folder null.
            FolderInfo ldfiFolder = GetFolder(session, strFolder, false);
            if (ldfiFolder == null)
            {
                switch (profile.nFolderHandling)
                {
                    case FolderHandling.CreateIfNotExist:
                        ldfiFolder = GetFolder(session, strFolder, true);
                        if (ldfiFolder == null)
                        {
                            throw new Exception(string.Format(Resource.LFFolderNotExist, strFolder));
                        }
                        break;
                    case FolderHandling.AlternateFolder:
                        ldfiFolder = GetFolder(session, strFolder, true);
                        if (ldfiFolder == null)
                        {
                            throw new Exception(string.Format(Resource.LFAltFolderNotExist, strFolder));
                        }
                        break;
                }
            }

            // An empty file counts as imported without the importer being used, though the folder
            // may already have been created above.
            if (file.Length == 0)
            {
                return true;
            }

            // The stream stays open for the whole exchange, because seek and tell requests refer
            // to its position.
            using (FileStream stream = file.OpenRead())
            {
                // With an import volume, the importer is bound to the folder and volume when it is
                // built. Otherwise it is built from the session alone and then pointed at the
                // folder.
                VolumeInfo volume = GetImportVolume(profile, ldfiFolder);
                BriefcaseImporter importer;
                if (volume != null)
                {
                    importer = new BriefcaseImporter(ldfiFolder, volume, session);
                }
                else
                {
                    importer = new BriefcaseImporter(session);
                    importer.DestinationFolder = ldfiFolder;
                }
                using (importer)
                {
                    BriefcaseRequest request = importer.Import();
                    bool finished = false;
                    // The importer leads the exchange: each answer to a request returns the next
                    // request. The loop ends when the importer reports Done or sends a request
                    // type not handled here.
                    while (!finished && request.RequestType != BriefcaseRequestType.Done)
                    {
                        switch (request.RequestType)
                        {
                            case BriefcaseRequestType.Write:
                                int numRequested = request.DataRequested;
                                int numActual;
                                // A write request is served with as many bytes as remain, up to
                                // the amount requested: with 4096 requested and 1000 left, 1000
                                // are sent. At end of file a zero-length buffer is sent.
                                long remainingLength = (stream.Length - stream.Position);
                                if (remainingLength > 0)
                                {
                                    numActual = (int)Math.Min(numRequested, remainingLength);
                                }
                                else
                                {
                                    numActual = 0;
                                }
                                byte[] bytesRead = new byte[numActual];
                                if (numActual > 0)
                                {
                                    if (stream.Read(bytesRead, 0, numActual) != numActual)
                                    {
                                        // this should not happen, since we know we can get as many bytes as we "actually" requested.
                                        throw new Exception(Resource.UnknownError);
                                    }
                                }
                                request = importer.WriteData(bytesRead, numActual);
                                break;
                            case BriefcaseRequestType.Seek:
                                // Seeks are applied to the file stream with the importer's own
                                // offset and origin before the seek is acknowledged.
                                switch (request.SeekOrigin)
                                {
                                    case SeekOrigin.Begin:
                                        stream.Seek(request.SeekOffset, SeekOrigin.Begin);
                                        break;
                                    case SeekOrigin.Current:
                                        stream.Seek(request.SeekOffset, SeekOrigin.Current);
                                        break;
                                    case SeekOrigin.End:
                                        stream.Seek(request.SeekOffset, SeekOrigin.End);
                                        break;
                                }
                                request = importer.FinishedSeek();
                                break;
                            case BriefcaseRequestType.Tell:
                                request = importer.TellPosition(stream.Position);
                                break;
                            case BriefcaseRequestType.MatchTemplates:
                                // Template-matching rules are acknowledged without being applied.
                                TemplateMatchingRule[] templateName = request.MatchTemplates;
                                request = importer.FinishedMatchingTemplates();
                                break;
                            case BriefcaseRequestType.Wait:
                                request = importer.FinishedWait();
                                break;
                            default:
                                finished = true;
                                break;
                        }
                    }
                }
            }
            return true;
        }
    }
}
