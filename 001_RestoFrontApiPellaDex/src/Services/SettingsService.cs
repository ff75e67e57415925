/*
 * Implements IConfigService over a PellaDex.json file, keeping all values in one PluginSettings
 * object. The constructor loads that object. If the JSON file does not exist, the values are
 * copied from the XML config that ConfigService reads in the given directory. Save always writes
 * JSON, so after the first successful save the XML is no longer consulted. Reset repeats the load
 * and discards in-memory edits. Load errors are logged and leave defaults instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Resto.Front.Api.PellaDex.Configuration;
using Resto.Front.Api.PellaDex.Services.Abstract;

namespace Resto.Front.Api.PellaDex.Services
{
    public sealed class SettingsService : IConfigService
    {
        /// <summary>
        /// Public and replaced by Reset. A caller holding the old instance or its bindings list
        /// does not see reloaded values.
        /// </summary>
        public PluginSettings pluginSettings;

        internal SettingsService(string configsDirectoryPath)
        {
            if (configsDirectoryPath == null)
                throw new ArgumentNullException(nameof(configsDirectoryPath));
            
            // Holds a directory, not a file path. It is passed on to ConfigService, which builds
            // the XML file path inside it.
            ConfigFilePath = configsDirectoryPath;
            pluginSettings = LoadSettings();
        }
        
        /// <summary>
        /// The JSON file goes next to the plugin DLL when that DLL is under
        /// Plugins\Resto.Front.Api.PellaDex below the executing assembly's folder. Otherwise it goes
        /// directly in that folder.
        /// </summary>
        private string generateFileName()
        {
            // If the assembly location gives no directory, localDir stays empty and both candidate
            // paths become relative to the current working directory.
            var runningDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var localDir = string.Empty;
            if (!string.IsNullOrEmpty(runningDir))
                localDir = runningDir;
            var pluginDirectory = Path.Combine(localDir, "Plugins", "Resto.Front.Api.PellaDex");
            if (File.Exists(Path.Combine(pluginDirectory, "Resto.Front.Api.PellaDex.dll"))) return Path.Combine(pluginDirectory, "PellaDex.json");
            return Path.Combine(localDir, "PellaDex.json");
        }

        private PluginSettings LoadSettings()
        {
            // If loading fails, this default object is what is returned, with every string null
            // and an empty bindings list.
            var globalSettings = new PluginSettings();
            try
            {
                var filename = generateFileName();
                PluginContext.Log.Info("Путь файла настроек - " + filename);
                if (!File.Exists(filename))
                {
                    // The fallback ConfigService loads its XML lazily at the first property read
                    // below. Its load errors land in the catch like JSON errors. The bindings list
                    // is assigned from the one ConfigService returns.
                    var cfg = new ConfigService(ConfigFilePath);
                    globalSettings.ServiceUrl = cfg.ServiceUrl;
                    globalSettings.IikoAuthPin = cfg.IikoAuthPin;
                    globalSettings.AuthToken = cfg.AuthToken;
                    globalSettings.DiscountBindings = cfg.DiscountBindings;
                }
                else
                {
                    using (TextReader textReader = new StreamReader(filename))
                    {
                        // Fields missing from the JSON stay null, except the bindings, which stay an
                        // empty list.
                        globalSettings = JsonConvert.DeserializeObject<PluginSettings>(textReader.ReadToEnd());
                        textReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // After an error, globalSettings holds whatever was assigned before the failure,
                // often just the defaults.
                PluginContext.Log.Error("GlobalSettingsXML Load() - " + ex.ToString());
            }
            return globalSettings;
        }

        public bool Save()
        {
            // Serialization runs outside the try, so its exceptions reach the caller instead of
            // returning false.
            var json = JsonConvert.SerializeObject(pluginSettings);
            try
            {
                var filename = generateFileName();
                PluginContext.Log.Info("Путь файла настроек - " + filename);
                // StreamWriter creates or overwrites the file. Failures such as a missing
                // directory are logged and turn into a false result.
                using (TextWriter textWriter = new StreamWriter(filename))
                {
                    textWriter.Write(json);
                    textWriter.Flush();
                    textWriter.Close();
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("SaveTapperAPI", ex);
                return false;
            }
            return true;
        }

        public void Reset()
        {
            // Rebuilds settings from disk the same way as the constructor, including the XML
            // fallback if no JSON file exists yet.
            pluginSettings = LoadSettings();
        }

        /// <summary>
        /// Путь к файлу конфигурации плагина.
        /// </summary>
        public string ConfigFilePath { get; private set; }

        public string ServiceUrl
        {
            get { return pluginSettings.ServiceUrl; }
            set { pluginSettings.ServiceUrl = value; }
        }

        public string IikoAuthPin
        {
            get { return pluginSettings.IikoAuthPin; }
            set { pluginSettings.IikoAuthPin = value; }
        }
        
        public string AuthToken
        {
            get { return pluginSettings.AuthToken; }
            set { pluginSettings.AuthToken = value; }
        }

        public List<DiscountBinding> DiscountBindings
        {
            get { return pluginSettings.DiscountBindings; }
            set { pluginSettings.DiscountBindings = value; }
        }

        [JsonObject]
        public class PluginSettings
        {
            [JsonProperty(PropertyName = "ServiceUrl")]
            public string ServiceUrl { get; set; }
		    
            [JsonProperty(PropertyName = "IikoAuthPin")]
            public string IikoAuthPin { get; set; }
		    
            [JsonProperty(PropertyName = "AuthToken")]
            public string AuthToken { get; set; }
		    
            /// <summary>
            /// The bindings are stored under the JSON key IIKOServerAPIPass, so hand-written files
            /// must use that key.
            /// </summary>
            [JsonProperty(PropertyName = "IIKOServerAPIPass")]
            public List<DiscountBinding> DiscountBindings { get; set; } = new List<DiscountBinding>();
        }
    }
}
