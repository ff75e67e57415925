/*
 * Result of a promo reservation, parsed from the promoReserveId, promoKey and warning JSON fields.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.PellaDex.Services.Objects
{
    public class CreateOrderResponse
    {
        [JsonProperty("promoReserveId")]
        public string PromoReserveId { get; set; }

        [JsonProperty("promoKey")]
        public string PromoKey { get; set; }

        [JsonProperty("warning")]
        public string Warning { get; set; }
    }
}
