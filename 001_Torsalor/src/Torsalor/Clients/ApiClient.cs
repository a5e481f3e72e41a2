using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Torsalor.Clients
{
    /// <summary>
    /// Sends JSON requests to <see cref="BaseUri"/>. A call never throws: when no usable reply
    /// comes, <see cref="ApiError"/> is raised and the response has neither Success nor HasError.
    /// </summary>
    public class ApiClient
    {
        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public Uri BaseUri { get; set; }

        public event UnhandledExceptionEventHandler ApiError;

        public ApiClient(Uri baseUri)
        {
            BaseUri = baseUri;
        }

        /// <summary>
        /// Lets a derived client add headers to every request.
        /// </summary>
        protected virtual void PrepareRequest(HttpRequestMessage request)
        {
        }

        protected async Task<ClientResponse<TResult, TError>> Send<TResult, TError>(HttpMethod method, string path, object body = null)
        {
            var response = new ClientResponse<TResult, TError>();
            try
            {
                using (var request = new HttpRequestMessage(method, new Uri(BaseUri, path)))
                {
                    if (body != null)
                    {
                        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    }
                    PrepareRequest(request);

                    using (var reply = await _http.SendAsync(request).ConfigureAwait(false))
                    {
                        string text = await reply.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (reply.IsSuccessStatusCode)
                        {
                            response.Result = JsonConvert.DeserializeObject<TResult>(text);
                            response.Success = true;
                            return response;
                        }

                        // A failure status without an error body counts as no usable reply.
                        response.Error = JsonConvert.DeserializeObject<TError>(text);
                        if (response.Error == null)
                        {
                            throw new HttpRequestException($"{(int)reply.StatusCode} {reply.ReasonPhrase}");
                        }
                        response.HasError = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ApiError?.Invoke(this, new UnhandledExceptionEventArgs(ex, false));
            }
            return response;
        }
    }
}
