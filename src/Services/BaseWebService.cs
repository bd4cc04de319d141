/*
 * Base for outbound REST clients: each call writes auth and App-Package headers onto one
 * HttpClient's default headers, then sends a GET when there is no JSON body or a POST when there
 * is, and reads the response as text. Operate deserializes a successful body, while the
 * WasCallSuccessful methods report only the status. Because headers live on the shared client they
 * carry over to later calls on the same instance, and an empty token leaves any earlier auth
 * header in place.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Melrinix.Common.RESTAPI.Services
{
    public abstract class BaseWebService
    {
        protected string AppPackage;
        protected readonly HttpClient Client;
        public BaseWebService(IConfiguration config)
        {
            AppPackage = config["AppPackage"];
            Client = new HttpClient();
        }
        protected virtual Task<bool> WasGetCallSuccessful(string token, string url)
        {
            SetHeaders(token);
            var request = GetRequest(url);
            return WasRepsonseSuccessful(token, request);
        }
        protected virtual Task<bool> WasPostCallSuccessful(string token, string url, string json)
        {
            SetHeaders(token);
            var request = PostRequest(url, json);
            return WasRepsonseSuccessful(token, request);
        }
        protected virtual async Task<bool> WasRepsonseSuccessful(string token, Task<HttpResponseMessage> request)
        {
            // The body is read and discarded; only the success status is returned.
            var (isSuccessful, _) = await GetResponseContent(request);
            return isSuccessful;
        }


        protected virtual Task<T> Operate<T>(string url) => Operate<T>("", url, "");
        /// <summary>
        /// A dto always serializes to non-empty text (null gives "null"), so these overloads always
        /// POST.
        /// </summary>
        protected virtual Task<T> Operate<T>(string url, object dto)
        {
            var json = JsonSerializer.Serialize(dto);
            return Operate<T>("", url, json);
        }
        protected virtual Task<T> Operate<T>(string token, string url, object dto)
        {
            var json = JsonSerializer.Serialize(dto);
            return Operate<T>(token, url, json);
        }
        protected virtual async Task<T> Operate<T>(string token, string url, string json = "")
        {
            SetHeaders(token);
            var request = RequestToUse(url, json);

            return await GetResponse<T>(request);
        }
        protected virtual async Task<T> GetResponse<T>(Task<HttpResponseMessage> request)
        {
            var (isSuccessful, content) = await GetResponseContent(request);

            if (isSuccessful)
            {
                var serializationOptions = new JsonSerializerOptions()
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };

                // An empty body yields default(T), such as null for a class or 0 for int.
                return string.IsNullOrEmpty(content) ? default : JsonSerializer.Deserialize<T>(content, serializationOptions);
            }

            // A failure status throws a plain Exception whose message is the response body.
            throw new Exception(content);
        }
        protected virtual async Task<(bool IsSuccessful, string Content)> GetResponseContent(Task<HttpResponseMessage> request)
        {
            // The response is disposed once its body has been read.
            using var response = await request;
            var content = await response.Content.ReadAsStringAsync();
            return (response.IsSuccessStatusCode, content);
        }
        protected virtual Task<HttpResponseMessage> RequestToUse(string url, string json)
        {
            return string.IsNullOrEmpty(json)
                ? GetRequest(url)
                : PostRequest(url, json);
        }
        protected virtual Task<HttpResponseMessage> GetRequest(string url)
        {
            return Client.GetAsync(url);
        }
        protected virtual Task<HttpResponseMessage> PostRequest(string url, string json)
        {
            var body = new StringContent(json, Encoding.UTF8, "application/json");
            return Client.PostAsync(url, body);
        }
        protected virtual void SetHeaders(string token)
        {
            if (!string.IsNullOrEmpty(token))
                SetAuthHeader(token);
            SetAppPackageHeader();
        }
        protected virtual void SetAuthHeader(string token)
        {
            // A colon marks the combined form the middleware builds: "k:u" sends AccessToken "k"
            // and UserToken "u" and clears Bearer auth; with "k:u:x" the part after the second
            // colon is dropped.
            if (token.Contains(':'))
            {
                var thirdPartyAppTokens = token.Split(":");
                Client.DefaultRequestHeaders.Authorization = null;
                RefreshHeader("AccessToken", thirdPartyAppTokens[0]);
                RefreshHeader("UserToken", thirdPartyAppTokens[1]);
            }
            else
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        protected virtual void SetAppPackageHeader()
        {
            RefreshHeader("App-Package", AppPackage);
        }
        protected virtual void RefreshHeader(string header, string value)
        {
            // Add on default headers appends rather than replaces, so an existing value is removed
            // first to keep exactly one.
            if (Client.DefaultRequestHeaders.Contains(header))
                Client.DefaultRequestHeaders.Remove(header);
            Client.DefaultRequestHeaders.Add(header, value);
        }

    }

}
