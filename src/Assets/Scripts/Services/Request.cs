/*
 * Sends JSON requests to one backend over a single shared HttpClient whose base address and
 * certificate handling are fixed once, when the type is first used, from the "Mode" player
 * preference. Get, Post and PostDevice each join the base address with a path, and return (true,
 * parsed body) on a success status or (false, null) on any other status or exception. Post sets
 * the device token header on the shared client before sending, so that header stays on every later
 * request through that client.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using App.Utils;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace App.Services
{
    public abstract class Request
    {
        /// <summary>
        /// Read only once, during static initialization, so changing the "Mode" preference later
        /// has no effect until the app restarts.
        /// </summary>
        private static bool _isDevelopmentMode = PlayerPrefs.GetString("Mode") == "dev";
        /// <summary>
        /// Paths are appended with no separator, so entity must begin with "/", as "/api/devices"
        /// does in PostDevice.
        /// </summary>
        private static string _url = _isDevelopmentMode ? "https://127.0.0.1:8000" : "https://api.game-backend.example";

        /// <summary>
        /// Static and shared by every method and subclass, so default headers set here affect all
        /// requests.
        /// </summary>
        private static HttpClient _client = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = _isDevelopmentMode
                ? (message, cert, chain, errors) => errors == SslPolicyErrors.None
                    || (message.RequestUri != null && message.RequestUri.IsLoopback)
                : null
        });

        public async Task<(bool, JObject)> Get(string entity)
        {
            var uri = $"{_url}{entity}";

            try
            {
                var response = await _client.GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // JObject.Parse throws when the body is not a JSON object (for example a
                    // top-level array); the catch below turns that into (false, null).
                    return (true, JObject.Parse(content));
                }

                return (false, null);
            }
            catch (Exception ex)
            {
                return (false, null);
            }
        }

        public static async Task<(bool success, JObject content)> Post(JObject data, string entity)
        {
            try
            {
                var uri = $"{_url}{entity}";
                var content = new StringContent(
                    data.ToString(),
                    Encoding.UTF8,
                    "application/ld+json"
                );
                // Replaces the header StringContent built, leaving the bare media type without the
                // charset parameter.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/ld+json");

                // Add would put a second value on the header, so any earlier token is removed
                // first.
                if (_client.DefaultRequestHeaders.Contains("X-AUTH-TOKEN"))
                {
                    _client.DefaultRequestHeaders.Remove("X-AUTH-TOKEN");
                }
                _client.DefaultRequestHeaders.Add("X-AUTH-TOKEN", PlayerPrefs.GetString("DeviceToken"));

                var response = await _client.PostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    return (true, JObject.Parse(responseContent));
                }

                return (false, null);
            }
            catch (Exception ex)
            {
                return (false, null);
            }
        }

        /// <summary>
        /// Returns nested objects and arrays as Json.NET token objects, not as dictionaries or
        /// lists.
        /// </summary>
        public Dictionary<string, object> JsonToDictionary(string data)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
        }

        /// <summary>
        /// Sends no token header of its own, though one set by an earlier Post is still sent.
        /// </summary>
        public static async Task<(bool success, JObject content)> PostDevice()
        {
            try
            {
                var uri = $"{_url}/api/devices";
                // An empty dictionary serializes to "{}", so the body is an empty JSON object.
                var content = new StringContent(
                    JsonConvert.SerializeObject(new Dictionary<int, string>(), new JsonSerializerSettings
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver(),
                        NullValueHandling = NullValueHandling.Ignore
                    }), 
                    Encoding.UTF8, 
                    "application/ld+json"
                );
                content.Headers.ContentType = new MediaTypeHeaderValue("application/ld+json");

                var response = await _client.PostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    return (true, JObject.Parse(responseContent));
                }

                return (false, null);
            }
            catch (Exception ex)
            {
                return (false, null);
            }
        }

        /// <summary>
        /// Protected, so only subclasses can make the instances that Get and JsonToDictionary need.
        /// </summary>
        protected Request()
        {
        }
    }
}
