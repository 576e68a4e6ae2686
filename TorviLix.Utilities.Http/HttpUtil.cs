/*
 * Sends GET, POST and DELETE calls through an injected HttpClient and turns each reply into a
 * ResponseContent. Query arguments are URL-encoded into a query string and POST bodies are
 * serialized to JSON. A 401 or 500 reply returns early with just its status (GET also fills Errors
 * on 500); otherwise the body is parsed case-insensitively as a GetResponse envelope, or taken raw
 * for a string GET, and its Content is returned with the status.
 */
using TorviLix.Utilities.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace TorviLix.Utilities.Http
{
    public class HttpUtil : IHttpHelper
    {
        /// <summary>
        /// Used for every request, so its base address and default headers, if set, apply to each
        /// call.
        /// </summary>
        private readonly HttpClient _httpClient;

        public HttpUtil(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }
        /// <summary>
        /// Args are appended in order, the first after '?' and later ones after '&amp;': (a, "x y")
        /// and (b, "1") give url + "?a=x+y&amp;b=1".
        /// </summary>
        public async Task<ResponseContent<T>> GetRequest<T>(string url, params QueryStringParam[] args)
        {
            StringBuilder queryString = new StringBuilder();
            int i = 0;
            foreach (var item in args)
            {
                // Values are URL encoded, so "&", "=" or spaces in them reach the server as typed.
                // With no args the URL is sent unchanged.
                queryString.Append((i > 0 ? "&" : "?") + item.Name + "=" + WebUtility.UrlEncode(item.Value));

                i++;
            }

            var response = await _httpClient.GetAsync(url + queryString.ToString());
            // Only 401 and 500 stop here; other statuses, such as 404, fall through and their
            // bodies are parsed like a success.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new ResponseContent<T>() { Status = HttpStatusCode.Unauthorized };
            }
            else if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                // The only path that fills Errors, with fixed text rather than anything from the
                // reply body.
                return new ResponseContent<T>() { Errors = new Dictionary<string, List<string>> { { "Internal Server Error", new List<string> { "Internal Server Error" } } }, Content = default(T), Status = HttpStatusCode.InternalServerError };
            }
            string results = await response.Content.ReadAsStringAsync();

            GetResponse<T> data = null;
            // A string result skips JSON parsing, so the raw body becomes Content as is.
            if (typeof(T) == typeof(string))
            {
                data = new GetResponse<T> { Content = (T)Convert.ChangeType(results, typeof(T)) };
            }
            else
                data = JsonSerializer.Deserialize<GetResponse<T>>(results, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // Only Content comes from the envelope; Status is the HTTP reply's own code.
            return new ResponseContent<T>()
            {
                Content = data.Content,
                Status = response.StatusCode
            };
        }

        public async Task<ResponseContent<T>> PostRequest<T>(string url, T content)
        {
            // If content implements ISaver<T>, the object from StripItemsForSaving is serialized
            // in its place.
            if(content is ISaver<T> saver)
            {
                content = saver.StripItemsForSaving();
            }

            // Outgoing JSON uses default serializer options, keeping C# property casing, while
            // replies are read case-insensitively.
            var response = await _httpClient.PostAsync(url, new StringContent(JsonSerializer.Serialize(content), Encoding.UTF8, @"application/json"));
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new ResponseContent<T>() { Status = HttpStatusCode.Unauthorized };
            }
            else if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                // The reason phrase only goes to the console; the result has the 500 status and no
                // Errors.
                Console.WriteLine(response.ReasonPhrase);
                return new ResponseContent<T>() { Status = HttpStatusCode.InternalServerError };
            }

            string results = await response.Content.ReadAsStringAsync();

            var data = JsonSerializer.Deserialize<GetResponse<T>>(results, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            return new ResponseContent<T>()
            {
                Content = data.Content,
                Status = response.StatusCode
            };
        }

        /// <summary>
        /// Same flow as the single-type overload, except the body has type Y and the reply is
        /// parsed as type T.
        /// </summary>
        public async Task<ResponseContent<T>> PostRequest<T, Y>(string url, Y content)
        {
            if (content is ISaver<Y> saver)
            {
                content = saver.StripItemsForSaving();
            }

            var response = await _httpClient.PostAsync(url, new StringContent(JsonSerializer.Serialize(content), Encoding.UTF8, @"application/json"));
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new ResponseContent<T>() { Status = HttpStatusCode.Unauthorized };
            }
            else if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                Console.WriteLine(response.ReasonPhrase);
                return new ResponseContent<T>() { Status = HttpStatusCode.InternalServerError };
            }

            string results = await response.Content.ReadAsStringAsync();

            var data = JsonSerializer.Deserialize<GetResponse<T>>(results, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            return new ResponseContent<T>()
            {
                Content = data.Content,
                Status = response.StatusCode
            };
        }

        /// <summary>
        /// Builds the query string exactly as GetRequest does and sends it as a DELETE with no
        /// body.
        /// </summary>
        public async Task<ResponseContent<T>> DeleteRequest<T>(string url, params QueryStringParam[] args)
        {
            StringBuilder queryString = new StringBuilder();
            int i = 0;
            foreach (var item in args)
            {
                queryString.Append((i > 0 ? "&" : "?") + item.Name + "=" + WebUtility.UrlEncode(item.Value));

                i++;
            }

            var response = await _httpClient.DeleteAsync(url + queryString.ToString());

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new ResponseContent<T>() { Status = HttpStatusCode.Unauthorized };
            }
            else if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                return new ResponseContent<T>() { Status = HttpStatusCode.InternalServerError };
            }

            string results = await response.Content.ReadAsStringAsync();

            // A null JSON literal yields a null data object, which gives default content.
            var data = JsonSerializer.Deserialize<GetResponse<T>>(results, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            return new ResponseContent<T>()
            {
                Content = data == null ? default(T) : data.Content,
                Status = response.StatusCode
            };
        }
    }
}
