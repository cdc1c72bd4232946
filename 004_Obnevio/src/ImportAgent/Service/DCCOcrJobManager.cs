using System.Collections.Generic;
using Obnevio.DistributedProcessing.Common;
using Obnevio.DistributedProcessing.Modules.OcrLfEntryModuleInterface;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Sends repository entries to the distributed OCR job server named in the OCR settings, one
    /// manager per profile. Reloading the settings or stopping the service drops every manager, so
    /// the next job connects with the current settings.
    /// </summary>
    public sealed class DCCOcrJobManager
    {
        private static readonly Dictionary<string, DCCOcrJobManager> _instances = new Dictionary<string, DCCOcrJobManager>();
        private readonly DCCOcrSettings _settings;
        private DccJobManager _jobManager;

        private DCCOcrJobManager(DCCOcrSettings settings)
        {
            _settings = settings;
        }

        public static DCCOcrJobManager GetInstance(ISettingProvider settingProvider, DCCOcrSettings settings, string profileName)
        {
            lock (_instances)
            {
                DCCOcrJobManager manager;
                if (!_instances.TryGetValue(profileName, out manager))
                {
                    manager = new DCCOcrJobManager(settings);
                    _instances.Add(profileName, manager);
                }
                return manager;
            }
        }

        public static void DisposeAllInstance()
        {
            lock (_instances)
            {
                foreach (DCCOcrJobManager manager in _instances.Values)
                {
                    manager.GetJobManager(DccJobManagerCreationOptions.DisposeCurrentOnly);
                }
                _instances.Clear();
            }
        }

        /// <summary>
        /// OCRs the entry's pages on the job server; onlyPagesWithoutText is set when some pages
        /// already hold text (those of a PDF), which the job leaves as they are.
        /// </summary>
        public void OcrEntry(Session session, int entryId, bool onlyPagesWithoutText)
        {
            OcrLfEntryJob job = new OcrLfEntryJob(session.Repository.ServerName, session.Repository.Name, entryId, _settings.Ocr_Language);
            GetJobManager(DccJobManagerCreationOptions.CreateNewIfNotExist).SubmitJob(job);
        }

        private DccJobManager GetJobManager(DccJobManagerCreationOptions options)
        {
            lock (this)
            {
                if (options == DccJobManagerCreationOptions.CreateNewIfNotExist && _jobManager == null)
                {
                    _jobManager = new DccJobManager(_settings.SchedulerName, _settings.PortNumber);
                }
                else if (options == DccJobManagerCreationOptions.DisposeCurrentOnly && _jobManager != null)
                {
                    _jobManager.Dispose();
                    _jobManager = null;
                }
                return _jobManager;
            }
        }
    }
}
