/*
 * One promo from the promo list: its key and its display name, read from JSON.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.PellaDex.Services.Objects
{
    public class KeyItem
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
