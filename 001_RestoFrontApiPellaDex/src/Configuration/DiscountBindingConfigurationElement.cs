/*
 * Describes the discount-binding part of the plugin's configuration for System.Configuration.
 * DiscountBindingConfiguration exposes a discount-items collection, and each entry pairs a
 * required service-discount-key with a required iiko-discount-key. While the file is read, the
 * collection creates its entries through CreateNewElement and identifies each one by its
 * service-discount-key, so lookups, removals and duplicate handling all go by that key. In the
 * XML, entries are added, cleared and removed with the discount-item, clear and remove child tags.
 */
using System.Configuration;

namespace Resto.Front.Api.PellaDex.Configuration
{
    public class DiscountBindingConfiguration:ConfigurationElement
    {
        public const string IikoAuthPinProperty = "iiko-auth-pin";

        private const string DiscountItemsProperty = "discount-items";

        /// <summary>
        /// Optional, so a section without discount-items still loads; the base indexer then hands
        /// back an empty collection.
        /// </summary>
        [ConfigurationProperty(DiscountItemsProperty, IsRequired = false, IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(DiscountBindingItemElementCollection), AddItemName = "discount-item", ClearItemsName = "clear", RemoveItemName = "remove")]
        public DiscountBindingItemElementCollection DiscountItems
        {
            get { return (DiscountBindingItemElementCollection)base[DiscountItemsProperty]; }
        }
    }

    public class DiscountBindingItemConfigurationElement : ConfigurationElement
    {
        private const string ServiceDiscountKeyPropertyName = "service-discount-key";
        private const string IikoDiscountKeyPropertyName = "iiko-discount-key";

        [ConfigurationProperty(ServiceDiscountKeyPropertyName, IsRequired = true)]
        public string ServiceDiscountKey
        {
            get { return (string)base[ServiceDiscountKeyPropertyName]; }
            set { base[ServiceDiscountKeyPropertyName] = value; }
        }

        [ConfigurationProperty(IikoDiscountKeyPropertyName, IsRequired = true)]
        public string IikoDiscountKey
        {
            get { return (string)base[IikoDiscountKeyPropertyName]; }
            set { base[IikoDiscountKeyPropertyName] = value; }
        }
    }

    public class DiscountBindingItemElementCollection : ConfigurationElementCollection
    {
        public DiscountBindingItemConfigurationElement this[int index]
        {
            get { return (DiscountBindingItemConfigurationElement)BaseGet(index); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new DiscountBindingItemConfigurationElement();
        }

        /// <summary>
        /// Two discount-item entries with the same service-discount-key count as the same key; the
        /// iiko-discount-key plays no part in identity.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DiscountBindingItemConfigurationElement)element).ServiceDiscountKey;
        }

        /// <summary>
        /// Adds through the base collection, which applies the key from GetElementKey.
        /// </summary>
        public void Add(DiscountBindingItemConfigurationElement element)
        {
            BaseAdd(element);
        }

        public void Clear()
        {
            BaseClear();
        }
    }
}
