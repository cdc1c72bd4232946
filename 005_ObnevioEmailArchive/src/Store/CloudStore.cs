/*
 * Implements IStore with XML files kept in the folder of the running assembly. The constructor
 * reads cloudConfig.xml into a CloudConfiguration, whose ACS endpoint, application key and shared
 * secret LoadImportProfiles copies into each profile's cloud settings. Only Configuration objects
 * can be saved or loaded: they are written to and read from config.xml with XmlSerializer, and
 * other object types and several other operations throw NotSupportedException.
 */
using Obnevio.EmailArchive.Models;
using System;
using Obnevio.EmailArchive.Logging;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Store
{
    class CloudStore : IStore
    {
        private string _localXmlDirectory;
        private CloudConfiguration _cloudConfig;

        public CloudStore()
        {
            // Both cloudConfig.xml and config.xml are found relative to the assembly file, not the
            // working directory, so they must sit beside the binary.
            _localXmlDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string cloudConfigPath = Path.Combine(_localXmlDirectory, "cloudConfig.xml");

            // This runs in the constructor, so a missing or unreadable cloudConfig.xml makes
            // construction throw and no store is created.
            _cloudConfig = (CloudConfiguration)Deserialize(cloudConfigPath, typeof(CloudConfiguration));
        }

        /// <summary>
        /// Any StoreObjectType other than Configuration throws NotSupportedException.
        /// </summary>
        public void Save(StoreObjectType objectType, object obj)
        {
            if (objectType == StoreObjectType.Configuration)
            {
                SaveConfiguration(obj);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public object Load(StoreObjectType objectType)
        {
            if (objectType == StoreObjectType.Configuration)
                return GetConfiguration();

            throw new NotSupportedException();
        }

        public bool TryLoadRouteRule(string uniqueId, out string accountId)
        {
            throw new NotSupportedException();
        }

        public List<ImportProfile> LoadImportProfiles(string accountID)
        {
            string resourceId = null;
            var importProfiles = new List<ImportProfile>();

            foreach (var profile in importProfiles)
            {
                profile.CloudRepositorySettings = new CloudRepositorySettingsDef()
                {
                    AcsEndPoint = _cloudConfig.AcsEndPoint,
                    AccountId = accountID,
                    ApplicationKey = _cloudConfig.AcsApplicationKey,
                    ResourceId = resourceId,
                    SharedSecret = _cloudConfig.AcsSharedSecret
                };
            }

            return importProfiles;
        }

        public List<ImportProfile> LoadAllProfiles()
        {
            throw new NotSupportedException();
        }

        private void SaveConfiguration(object config)
        {
            var configPath = Path.Combine(_localXmlDirectory, "config.xml");

            try
            {
                Serialize(config, configPath);
            }
            catch (Exception e)
            {
                // Any serialization or file error is rethrown wrapped with the config.xml path, so
                // callers can tell which file failed.
                var configException = new ConfigException(e, configPath);
                throw configException;
            }
        }

        private object GetConfiguration()
        {
            // Reads config.xml as a Configuration. Unlike SaveConfiguration, errors here are not
            // wrapped and reach the caller as thrown.
            return Deserialize(Path.Combine(_localXmlDirectory, "config.xml"), typeof(Configuration));
        }

        private static object Deserialize(string inputFile, Type type)
        {
            XmlSerializer x = new XmlSerializer(type);

            // XML elements and attributes with no matching member go to the empty handlers below,
            // so they are skipped and reading carries on.
            x.UnknownNode += new XmlNodeEventHandler(OnUnknownNode);
            x.UnknownAttribute += new XmlAttributeEventHandler(OnUnknownAttribute);
            using (FileStream fs = File.OpenRead(inputFile))
            {
                return x.Deserialize(fs);
            }
        }

        private static void OnUnknownAttribute(object sender, XmlAttributeEventArgs e) { }

        private static void OnUnknownNode(object sender, XmlNodeEventArgs e) { }

        private static void Serialize(object obj, string outputFile)
        {
            // FileMode.Create truncates an existing file, so config.xml afterwards holds only the
            // newly serialized object.
            using (FileStream fs = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
            {
                Serialize(obj, fs);
            }
        }

        private static void Serialize(object inputObject, Stream outputStream)
        {
            // The serializer is built from the object's runtime type, so a derived type is written
            // with its own members. A null object fails at GetType.
            XmlSerializer x = new XmlSerializer(inputObject.GetType());
            x.Serialize(outputStream, inputObject);
        }

        public void UpdateProfiles(string existingProfilePath, string newProfilePath)
        {
        }
    }
}
