/*
 * Implements IConfigService over an XML file named pellaDexPluginConfig.xml in the given
 * directory. The file is loaded lazily: the first property read or Save triggers
 * SerializableConfig.Load. Every property forwards to that loaded object. Reset swaps in a fresh
 * lazy loader, so the next access rereads the file and drops unsaved edits. SettingsService uses
 * this class as its fallback source when its JSON file is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Resto.Front.Api.PellaDex.Configuration;
using Resto.Front.Api.PellaDex.Services.Abstract;
using Resto.Framework.Common;

namespace Resto.Front.Api.PellaDex.Services
{
    public sealed class ConfigService : IConfigService
    {
        /// <summary>
        /// Not readonly because Reset replaces it. Code holding a reference to the old loaded
        /// object, such as the DiscountBindings list, keeps the old data.
        /// </summary>
        LazyObject<SerializableConfig> _serializableConfig;

        internal ConfigService(string configsDirectoryPath)
        {
            if(configsDirectoryPath == null)
                throw new ArgumentNullException(nameof(configsDirectoryPath));

            ConfigFilePath = Path.Combine(configsDirectoryPath, "pellaDexPluginConfig.xml");
            _serializableConfig = new LazyObject<SerializableConfig>(() => SerializableConfig.Load(ConfigFilePath));
        }

        public bool Save()
        {
            // If nothing was read yet, this loads the file first and then writes the same values
            // back.
            return _serializableConfig.Value.Save(ConfigFilePath);
        }

        public void Reset()
        {
            _serializableConfig = new LazyObject<SerializableConfig>(() => SerializableConfig.Load(ConfigFilePath));
        }

        /// <summary>
        /// Путь к файлу конфигурации плагина.
        /// </summary>
        public string ConfigFilePath { get; private set; }

        public string ServiceUrl
        {
            get { return _serializableConfig.Value.ServiceUrl; }
            set { _serializableConfig.Value.ServiceUrl = value; }
        }

        public string IikoAuthPin
        {
            get { return _serializableConfig.Value.IikoAuthPin; }
            set { _serializableConfig.Value.IikoAuthPin = value; }
        }
        
        public string AuthToken
        {
            get { return _serializableConfig.Value.AuthToken; }
            set { _serializableConfig.Value.AuthToken = value; }
        }

        public List<DiscountBinding> DiscountBindings
        {
            get { return _serializableConfig.Value.DiscountBindings; }
            set { _serializableConfig.Value.DiscountBindings = value; }
        }
    }
}
