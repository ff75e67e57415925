/*
 * Root configuration section for the plugin, read through System.Configuration. It requires an
 * iiko-auth-pin attribute and a service-configuration element that holds the service URL and
 * token. It also accepts an optional discount-binding element with the discount mappings.
 */
using System.Configuration;

namespace Resto.Front.Api.PellaDex.Configuration
{
    public class PluginConfigurationHandler:ConfigurationSection
    {
        public const string IikoAuthPinProperty = "iiko-auth-pin";
        public const string DiscountBindingProperty = "discount-binding";
        public const string ServiceConfigurationProperty = "service-configuration";

        [ConfigurationProperty(IikoAuthPinProperty, IsRequired = true)]
        public string IikoAuthPin
        {
            get { return (string)base[IikoAuthPinProperty]; }
            set { base[IikoAuthPinProperty] = value; }
        }

        [ConfigurationProperty(ServiceConfigurationProperty, IsRequired = true)]
        public ServiceConfiguration ServiceConfiguration
        {
            get { return (ServiceConfiguration)base[ServiceConfigurationProperty]; }
            set { base[ServiceConfigurationProperty] = value; }
        }
        
        /// <summary>
        /// Not required, so a file without discount-binding still loads; the getter then returns an
        /// element with an empty item collection.
        /// </summary>
        [ConfigurationProperty(DiscountBindingProperty, IsRequired = false)]
        public DiscountBindingConfiguration DiscountBinding
        {
            get { return (DiscountBindingConfiguration)base[DiscountBindingProperty]; }
            set { base[DiscountBindingProperty] = value; }
        }
    }
}
