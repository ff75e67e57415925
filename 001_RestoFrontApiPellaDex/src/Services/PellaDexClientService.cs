/*
 * Talks to the promo service over HTTP. Each public method opens a fresh HttpClient from
 * CreateClient, builds its URL from the configured ServiceUrl, sends one request, reads the whole
 * body as a string and logs the status code and body. A status other than 200 becomes a
 * PellaDexServiceException built from the body parsed as ErrorResponse; otherwise the body is
 * parsed into the result type or returned as is. The only shared state is the injected config and
 * log services.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Resto.Front.Api.PellaDex.Exceptions;
using Resto.Front.Api.PellaDex.Services.Abstract;
using Resto.Front.Api.PellaDex.Services.Objects;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Resto.Front.Api.PellaDex.Services
{
    public class PellaDexClientService : IClientService
    {
        #region Private Readonly Fields

        /// <summary>
        /// Gets one Info entry per request, with its parameters, status code and raw response body.
        /// </summary>
        private readonly ILogService _logService;

        /// <summary>
        /// Supplies ServiceUrl and AuthToken, which are read anew each time a request is built, so
        /// a changed setting applies to the next call.
        /// </summary>
        private readonly IConfigService _configService;

        #endregion

        #region Constructor

        public PellaDexClientService(IConfigService configService, ILogService logService)
        {
            _configService = configService;
            _logService = logService;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reserves a promo by a scanned code. Any status other than 200 is thrown as
        /// PellaDexServiceException carrying the service's error text.
        /// </summary>
        public async Task<CreateOrderResponse> CreateOrder(string code)
        {
            using (var client = CreateClient())
            {
                // The code becomes the last path segment: a code ABC12 requests
                // .../promo-reserve/code/ABC12 under ServiceUrl.
                var response = await client.GetAsync($@"{_configService.ServiceUrl}/admin/api/iiko/promo-reserve/code/{code}");
                var stringContent = await response.Content.ReadAsStringAsync();

                // The log is written before the status check, so failed calls are recorded with
                // their body too.
                _logService.Info($@"promo-reserve, code={code}, response => code:{response.StatusCode}, content:{stringContent}");

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // The error body is parsed with the camel-case settings. An empty body gives a
                    // null ErrorResponse, and a body that is not JSON makes Newtonsoft throw its
                    // own parse exception in place of PellaDexServiceException.
                    throw new PellaDexServiceException(JsonConvert.DeserializeObject<ErrorResponse>(stringContent,
                        GetJsonSerializerOptions()));
                }

                // Default settings are enough here because every property carries an explicit
                // JsonProperty name; fields missing from the body stay null.
                return JsonConvert.DeserializeObject<CreateOrderResponse>(stringContent);
            }
        }

        /// <summary>
        /// Same flow as CreateOrder, but for a code typed in by hand: it calls the manual-code path
        /// and returns the same reservation shape.
        /// </summary>
        public async Task<CreateOrderResponse> GetReservedId(string code)
        {
            using (var client = CreateClient())
            {
                var response =
                    await client.GetAsync($@"{_configService.ServiceUrl}/admin/api/iiko/promo-reserve/manual-code/{code}");
                var stringContent = await response.Content.ReadAsStringAsync();

                _logService.Info($@"promo-reserve manual-code, code={code}, response => code:{response.StatusCode}, content:{stringContent}");

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new PellaDexServiceException(JsonConvert.DeserializeObject<ErrorResponse>(stringContent,
                        GetJsonSerializerOptions()));
                }

                return JsonConvert.DeserializeObject<CreateOrderResponse>(stringContent);
            }
        }

        public async Task<string> ConfirmOrder(int orderId, ConfirmOrderRequest request)
        {
            using (var client = CreateClient())
            {
                // JsonProperty names take precedence over the camel-case resolver, so the fields
                // go out as total, number and time, with time in Newtonsoft's default ISO 8601
                // form.
                var requestString = JsonConvert.SerializeObject(request, GetJsonSerializerOptions());
                var jsonContent = new StringContent(requestString, Encoding.UTF8, "application/json");

                // orderId fills the path, so order 42 is closed through PUT
                // .../promo-reserve/42/close.
                var response = await client.PutAsync($@"{_configService.ServiceUrl}/admin/api/iiko/promo-reserve/{orderId}/close",
                    jsonContent);
                var stringContent = await response.Content.ReadAsStringAsync();

                _logService.Info($@"order close, orderId={orderId}, request={requestString}" +
                                 $@"{Environment.NewLine} response => code:{response.StatusCode}, content:{stringContent}");

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new PellaDexServiceException(JsonConvert.DeserializeObject<ErrorResponse>(stringContent,
                        GetJsonSerializerOptions()));
                }

                // On success the body is returned without parsing, as whatever text the service
                // sent.
                return stringContent;
            }
        }

        public async Task<string> CancelOrder(int orderId)
        {
            using (var client = CreateClient())
            {
                // Cancel carries no data, yet an empty body labelled application/json still goes
                // with the PUT.
                var jsonContent = new StringContent("", Encoding.UTF8, "application/json");
                var response =
                    await client.PutAsync($@"{_configService.ServiceUrl}/admin/api/iiko/promo-reserve/{orderId}/cancel", jsonContent);
                var stringContent = await response.Content.ReadAsStringAsync();

                _logService.Info($@"Cancel order, orderId={orderId}, response => code:{response.StatusCode}, content:{stringContent}");

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new PellaDexServiceException(JsonConvert.DeserializeObject<ErrorResponse>(stringContent,
                        GetJsonSerializerOptions()));
                }

                return stringContent;
            }
        }

        public async Task<List<KeyItem>> GetPromoList()
        {
            using (var client = CreateClient())
            {
                var response = await client.GetAsync($@"{_configService.ServiceUrl}/admin/api/iiko/promo");
                var stringContent = await response.Content.ReadAsStringAsync();

                _logService.Info($@"get promo-list, response => code:{response.StatusCode}, content:{stringContent}");

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new PellaDexServiceException(JsonConvert.DeserializeObject<ErrorResponse>(stringContent,
                        GetJsonSerializerOptions()));
                }

                // Parsed with the same settings as errors; a JSON array of key/name objects
                // becomes the list, and an empty array gives an empty list.
                return JsonConvert.DeserializeObject<List<KeyItem>>(stringContent, GetJsonSerializerOptions());
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each client belongs to the calling method's using block and is disposed there, so
        /// requests share no connection object.
        /// </summary>
        private HttpClient CreateClient()
        {
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
            // The token goes into the Authorization header exactly as configured, with no scheme
            // prefix added here.
            client.DefaultRequestHeaders.Add("Authorization", _configService.AuthToken);
            return client;
        }

        private JsonSerializerSettings GetJsonSerializerOptions()
        {
            // A new settings object for each call: property names without an explicit JsonProperty
            // are written in camel case, and enums as their names.
            return new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Converters = { new StringEnumConverter() }
            };
        }

        #endregion
    }
}
