/*
 * Body of the order-close call, serialized to JSON as total, number and time.
 */
using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.PellaDex.Services.Objects
{
    public class ConfirmOrderRequest
    {
        [JsonProperty("total")]
        public decimal TotalSum { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("time")]
        public DateTime Time { get; set; }
    }
}
