/*
 * XML-serializable mapping entry: an integer id plus a service discount key and an iiko discount
 * key, all written as attributes of one element.
 */
using System;
using System.Xml.Serialization;

namespace Resto.Front.Api.PellaDex.Configuration
{
    [Serializable]
    public class DiscountBinding
    {
        [XmlAttribute(AttributeName = @"id")]
        public int Id { get; set; }

        [XmlAttribute(AttributeName = @"service-discount-key")]
        public string ServiceDiscountKey { get; set; }

        [XmlAttribute(AttributeName = @"iiko-discount-key")]
        public string IikoDiscountKey { get; set; }
    }
}
