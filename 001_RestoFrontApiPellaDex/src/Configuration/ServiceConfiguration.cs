/*
 * Configuration element with the promo service connection settings: a required service-url and a
 * required auth-token, each kept in the element's property bag under its attribute name, so
 * loading fails if either is missing.
 */
using System.Configuration;

namespace Resto.Front.Api.PellaDex.Configuration
{
    public class ServiceConfiguration:ConfigurationElement
    {
        public const string ServiceUrlProperty = "service-url";
        public const string AuthTokenProperty = "auth-token";

        [ConfigurationProperty(ServiceUrlProperty, IsRequired = true)]
        public string ServiceUrl
        {
            get { return (string)base[ServiceUrlProperty]; }
            set { base[ServiceUrlProperty] = value; }
        }

        [ConfigurationProperty(AuthTokenProperty, IsRequired = true)]
        public string AuthToken
        {
            get { return (string)base[AuthTokenProperty]; }
            set { base[AuthTokenProperty] = value; }
        }
    }
}
