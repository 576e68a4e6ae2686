/*
 * Wraps an HttpClient for JSON calls to the server's /api/ path. The constructor picks the base
 * address from network discovery when that is enabled and finds a server within about five
 * seconds, and from configuration otherwise. Each request method builds the URL and sends the
 * call. It maps 401 and 500 to a ResponseContent holding only a status, except that GET also adds
 * an error entry on 500 and on refused connections. For any other status it deserializes the body
 * as GetResponse<T>, ignoring name case, and returns that object's Content together with the
 * response status.
 */
namespace TorviLix.Utilities.Http
{
	using SYRORIX.JobScheduler.Client.UI.Services;
	using SYRORIX.TaskScheduler.Common.MAUI;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
    using System.Text;
    using System.Text.Json;
	using System.Text.Json.Serialization;
	using System.Threading.Tasks;
	using TorviLix.Utilities.LowLevelNetworking;
    using TorviLix.Utilities.Common;
    using System.Net.Http.Headers;

    public class HttpUtil2 : IHttpHelper
	{
		private readonly HttpClient _httpClient;
		private readonly JsonConfigService _config;
		public HttpUtil2(JsonConfigService config, NetworkDiscovery network)
		{
			_config = config;
            if (_config.Configuration.ServerConfig.CanAutoDiscovery)
			{
				// Blocks the constructing thread, checking every 500 ms for up to ten tries (about
				// five seconds) for discovery's Pong handler to set ServerLocation; when it is
				// already set, there is no wait.
				if (network.ServerLocation == null)
					for (var x = 0; x < 10; x++)
					{
						Task.Delay(500).Wait();
						if (network.ServerLocation != null)
							break;
					}

				if (network.ServerLocation != null)
				{
					_httpClient = new HttpClient
					{
						BaseAddress = new Uri($@"http://{network.ServerLocation.Address}:{network.ServerLocation.Port}/api/")
					};
				}
			}
			// Without a server found by discovery, the configured address is used.
			if (_httpClient == null)
			{
				_httpClient = new HttpClient
				{
					BaseAddress = new Uri($@"http://{_config.Configuration.ServerConfig.ServerLocation}:{_config.Configuration.ServerConfig.ServerPort}/api/")
				};
			}
		}


		public async Task<ResponseContent<T>> GetRequest<T>(string url, params QueryStringParam[] args)
		{
			var queryString = new StringBuilder();
			var count = 0;
			// The first parameter gets "?" and later ones "&". Values are URL-encoded but names
			// are not, e.g. (a, "1 2") and (b, "x") give "?a=1+2&b=x".
			foreach (var query in args)
			{
				queryString.Append($"{(count > 0 ? "&" : "?")}{query.Name}={WebUtility.UrlEncode(query.Value)}");
				count++;
			}

            HttpResponseMessage response;
            try
            {
                response = await _httpClient.GetAsync(url + queryString.ToString());
            }
            catch (Exception ex)
            {
                // A refused connection is recognised only by matching either of two message texts.
                // It is then reported as a 500 with a "Could not Connect" error instead of being
                // thrown.
                if (ex.Message.Contains("No connection could be made because the target machine actively refused it.") || ex.Message.Contains("Connection refused"))
                {
                    return new ResponseContent<T>()
                    {
                        Errors = new Dictionary<string, List<string>> { { "Could not Connect", new List<string>() { "Could not Connect" } } },
                        Content = default(T),
                        Status = HttpStatusCode.InternalServerError
                    };
                }
                // Any other failure propagates to the caller.
                throw ex;
            }
			
			// A 401 yields only the status; Content stays default and Errors is not set.
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
                return new ResponseContent<T>()
				{
					Status = HttpStatusCode.Unauthorized
				};
			}

			if (response.StatusCode == HttpStatusCode.InternalServerError)
			{
				return new ResponseContent<T>()
				{
                    Errors = new Dictionary<string, List<string>> { { "Internal Server Error", new List<string>() { "Internal Server Error" } } },
                    Content = default(T),
                    Status = HttpStatusCode.InternalServerError
				};
			}

			// Every other status, including 404 and other 4xx codes, reaches this point, so the
			// body has to parse as a GetResponse<T> wrapper or deserialization throws.
			var returnObj = JsonSerializer.Deserialize<GetResponse<T>>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions
			{
				PropertyNameCaseInsensitive = true
			});

			return new ResponseContent<T>
			{
				Content = returnObj.Content,
				Status = response.StatusCode
			};
		}


		public async Task<ResponseContent<T>> PostRequest<T>(string url, T content)
		{
            // When the payload implements ISaver<T>, the object returned by StripItemsForSaving is
            // what gets serialized; the caller's own reference is not reassigned.
            if (content is ISaver<T> saver)
            {
				content = saver.StripItemsForSaving();
            }

            var response = await _httpClient.PostAsync(url, new StringContent(JsonSerializer.Serialize(content), Encoding.UTF8, "application/json"));

			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
                return new ResponseContent<T>()
				{
					Status = HttpStatusCode.Unauthorized
				};
			}

			if (response.StatusCode == HttpStatusCode.InternalServerError)
			{
				// Of all these methods, only this one logs the reason phrase to the console, and
				// unlike GetRequest it adds no Errors entry.
				Console.WriteLine(response.ReasonPhrase);
				
				return new ResponseContent<T>()
				{
					Status = HttpStatusCode.InternalServerError
				};
			}

			var returnObj = JsonSerializer.Deserialize<GetResponse<T>>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions
			{
				PropertyNameCaseInsensitive = true
			});

			return new ResponseContent<T>
			{
				Content = returnObj.Content,
				Status = response.StatusCode
			};
		}

        /// <summary>
        /// Same flow as PostRequest&lt;T&gt;, but the request body type Y and the response Content
        /// type T can differ; stripping applies when Y implements ISaver&lt;Y&gt;.
        /// </summary>
        public async Task<ResponseContent<T>> PostRequest<T, Y>(string url, Y content)
        {
            if (content is ISaver<Y> saver)
            {
                content = saver.StripItemsForSaving();
            }

            var response = await _httpClient.PostAsync(url, new StringContent(JsonSerializer.Serialize(content), Encoding.UTF8, "application/json"));

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new ResponseContent<T>()
                {
                    Status = HttpStatusCode.Unauthorized
                };
            }

            if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                return new ResponseContent<T>()
                {
                    Status = HttpStatusCode.InternalServerError
                };
            }

            var returnObj = JsonSerializer.Deserialize<GetResponse<T>>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            return new ResponseContent<T>
            {
                Content = returnObj.Content,
                Status = response.StatusCode
            };
        }

        public async Task<ResponseContent<T>> DeleteRequest<T>(string url, params QueryStringParam[] args)
		{
			var queryString = new StringBuilder();
			var count = 0;
			foreach (var query in args)
			{
				queryString.Append($"{(count > 0 ? "&" : "?")}{query.Name}={WebUtility.UrlEncode(query.Value)}");
				count++;
			}

			// Unlike GetRequest, this method does not catch connection failures, so they surface
			// as exceptions.
			var response = await _httpClient.DeleteAsync(url + queryString.ToString());

			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
                return new ResponseContent<T>()
				{
					Status = HttpStatusCode.Unauthorized
				};
			}

			if (response.StatusCode == HttpStatusCode.InternalServerError)
			{
				return new ResponseContent<T>()
				{
					Status = HttpStatusCode.InternalServerError
				};
			}

			var returnObj = JsonSerializer.Deserialize<GetResponse<T>>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions
			{
				PropertyNameCaseInsensitive = true
			});

			// A null deserialization result, as from a body holding the JSON literal null, gives
			// default(T) here instead of failing on returnObj.Content.
			return new ResponseContent<T>
			{
				Content = returnObj == null ? default(T) : returnObj.Content,
				Status = response.StatusCode
			};
		}
	}
}
