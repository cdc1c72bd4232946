/*
 * Reads and writes the application's Configuration as config.xml in the folder holding the
 * executing assembly, using FileSerializeUtil to do the serialization. Both methods rebuild the
 * same path on each call. Any failure is wrapped in a new Exception whose message is built from a
 * localized resource and includes that path and the inner error text.
 */
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.Models;
using System;
using System.IO;
using System.Reflection;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs
{
    internal class ConfigProvider
    {
        public static Configuration GetConfiguration()
        {
            string configPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "config.xml");
            try
            {
                // The "as" cast yields null, not an exception, when the stored object is not a
                // Configuration.
                return FileSerializeUtil.Deserialize(configPath, typeof(Configuration)) as Configuration;
            }
            catch (Exception e)
            {
                // Only the inner exception's message is kept; it is not attached as the inner
                // exception.
                throw new Exception(string.Format(Resources.Error_Fail_Get_Config, configPath, e.Message));
            }
        }

        public static void SaveConfiguration(Configuration config)
        {
            string configPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "config.xml");
            try
            {
                FileSerializeUtil.Serialize(config, configPath);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format(Resources.Error_Fail_Save_Config, configPath, e.Message));
            }
        }
    }
}
