/*
 * Error body from the service; its errors field is passed into PellaDexServiceException.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.PellaDex.Services.Objects
{
    public class ErrorResponse
    {
        [JsonProperty("errors")]
        public string Errors { get; set; }
    }
}
