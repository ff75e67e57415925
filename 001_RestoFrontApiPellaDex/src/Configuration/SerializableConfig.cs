/*
 * Loads the plugin settings from an XML file through ObjectStateSaver and writes them back. A
 * missing file, or one that cannot be read, is replaced by defaults that are saved at once.
 * Discount bindings are stored as a discount-bindings list of discount-binding elements, and Save
 * passes on the saver's success flag.
 */
using System;
using Resto.Framework.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Resto.Front.Api.PellaDex.Configuration
{
    [Serializable]
    public class SerializableConfig
    {
        public const string DefaultServiceUrl = @"https://api.promo-service.example";
        public const string DefaultIikoAuthPin = "1111";

        [XmlElement("service-url")]
        public string ServiceUrl { get; set; }

        [XmlElement("auth-token")]
        public string AuthToken { get; set; }

        [XmlElement("iiko-auth-pin")]
        public string IikoAuthPin { get; set; }

        [XmlArray(ElementName = @"discount-bindings")]
        [XmlArrayItem(ElementName = @"discount-binding")]
        public List<DiscountBinding> DiscountBindings { get; set; }

        public static SerializableConfig Load(string filePath)
        {
            SerializableConfig config;
            // Only NotFound and Corrupted are handled; for any other result, config stays as
            // LoadObject filled it.
            switch (ObjectStateSaver.LoadObject(filePath, out config))
            {
                case LoadState.NotFound:
                    config = new SerializableConfig()
                    {
                        ServiceUrl = DefaultServiceUrl,
                        IikoAuthPin = DefaultIikoAuthPin,
                        DiscountBindings = new List<DiscountBinding>()
                    };
                    // The defaults are written straight away so the file exists on the next start;
                    // Load returns them whether or not this write succeeds.
                    config.Save(filePath);
                    break;
                case LoadState.Corrupted:
                    // The backup name adds local time to the second plus the UTC offset hours, so
                    // backups from other seconds are kept, while the copy overwrites one made in
                    // the same second.
                    string backupPath = $@"{filePath}.{DateTime.Now:yyyyMMdd_HHmmsszz}";
                    try
                    {
                        System.IO.File.Copy(filePath, backupPath, true);
                        PluginContext.Log.WarnFormat("Config file {0} is corrupted, backup to {1}", filePath, backupPath);
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.WarnFormat("Config file {0} is corrupted, backup to {1} failed: {2}", filePath, backupPath, e);
                    }
                    // Whether or not the backup worked, the corrupted file is then overwritten
                    // with defaults through the NotFound branch.
                    goto case LoadState.NotFound;
            }

            return config;
        }

        public bool Save(string filePath)
        {
            return ObjectStateSaver.SaveObjectState(filePath, this);
        }
    }
}
