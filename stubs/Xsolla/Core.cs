// Stand-in for Xsolla's SDK (Xsolla.Core): web requests, which really post their JSON body with HttpClient, and JSON parsing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Xsolla.Core
{
    public class WebRequestHeader
    {
        public WebRequestHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public static class ParseUtils
    {
        /// <summary>The object that the JSON text holds, or null when it doesn't parse.</summary>
        public static T FromJson<T>(string json) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public class WebRequestHelper
    {
        private static readonly HttpClient _client = new();

        public static WebRequestHelper Instance { get; } = new();

        /// <summary>
        /// Sends the request synchronously and calls onComplete before returning, whereas the SDK
        /// sends it through a UnityWebRequest and reports when that completes. A failed connection
        /// gives response code 0, with the exception message as the error.
        /// </summary>
        public void PostUnityRequestNoAnalytics(string url, object jsonObject, List<WebRequestHeader> requestHeaders, Action<UnityWebRequest> onComplete)
        {
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(jsonObject));
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(body) };
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            foreach (WebRequestHeader header in requestHeaders ?? new List<WebRequestHeader>())
            {
                request.Headers.TryAddWithoutValidation(header.Name, header.Value);
            }
            UnityWebRequest result;
            try
            {
                using HttpResponseMessage response = _client.Send(request);
                string text = response.Content.ReadAsStringAsync().Result;
                string error = response.IsSuccessStatusCode ? null : $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                var headers = response.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value));
                result = new UnityWebRequest(url, body, (long)response.StatusCode, error, text, headers);
            }
            catch (HttpRequestException e)
            {
                result = new UnityWebRequest(url, body, 0, e.Message, null, new Dictionary<string, string>());
            }
            onComplete?.Invoke(result);
        }
    }
}
