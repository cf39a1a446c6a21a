/*
 * Sends JSON HTTP requests to the configured API and turns the replies into typed objects or
 * exceptions. Each public helper picks a verb and goes through ProcessWebRequest. That method
 * builds an absolute URI, gets a new client from GetHttpClient, sends the request by verb, and
 * passes the reply to HandleUnsuccessfulResponse before returning it. GetHttpClient uses the
 * shared Licensing.Service for login state, token and claims, and throws before any request is
 * sent unless the user is logged in with MFA. The typed helpers then deserialize the body with
 * ConvertWebResponse, which also turns a null result into an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Melrivex.Common.Config;
using Melrivex.Common.DTOs.SmartWorkpapers;
using Serilog;

namespace Melrivex.Common.Cloud
{
    public class ApiService
    {
        /// <summary>
        /// Read once when the service is built; ApiBaseUrl just forwards to it.
        /// </summary>
        private readonly CloudConfig _config;
        public string ApiBaseUrl => _config.ApiBaseUrl;

        public ApiService()
        {
            _config = new CloudConfig();
        }

        private async Task<HttpResponseMessage> ProcessWebRequest(string method, string url, HttpContent content = null)
        {
            var uri = new Uri(string.Format(url.StartsWith("/") ? "{0}{1}" : "{0}/{1}", ApiBaseUrl, url));
            
            // A new client is made and disposed for every request. GetHttpClient can throw login
            // or MFA exceptions here before anything is sent.
            using (var client = await GetHttpClient())
            {
                HttpResponseMessage response = null;
                
                // The verb must match exactly in upper case, so "get" falls to the default branch
                // and throws.
                switch (method)
                {
                    case "GET":
                        response = await client.GetAsync(uri).ConfigureAwait(false);
                        break;
                    case "POST":
                        response = await client.PostAsync(uri, content).ConfigureAwait(false);
                        break;
                    case "PUT":
                        response = await client.PutAsync(uri, content).ConfigureAwait(false);
                        break;
                    case "DELETE":
                        response = await client.DeleteAsync(uri).ConfigureAwait(false);
                        break;
                    default:
                        throw new Exception("Invalid Http Verb, cannot action request");
                }
                
                // Throws on any non-success status, so callers only ever receive successful
                // responses.
                HandleUnsuccessfulResponse(response, url);
                return response;
            }
        }
        
        
        /// <summary>
        /// Sends the request, then deserializes the body into T. Errors from either step propagate
        /// to the caller.
        /// </summary>
        public async Task<T> ProcessWebRequestResponse<T>(string method, string uri, HttpContent content = null) where T : new()
        {
            var response = await ProcessWebRequest(method, uri, content).ConfigureAwait(false);
            return ConvertWebResponse<T>(response);
        }
        
        
        public async Task<T> GetHttpResponseAsync<T>(string uri) where T : new()
        {
            return await ProcessWebRequestResponse<T>("GET", uri, null).ConfigureAwait(false);
        }

        /// <summary>
        /// The response body is discarded. Failure still surfaces as the exception thrown inside
        /// ProcessWebRequest.
        /// </summary>
        public async Task PostHttpAsync(string uri, HttpContent content)
        {
            await ProcessWebRequest("POST", uri, content).ConfigureAwait(false);
        }

        public async Task<T> PostHttpResponseAsync<T>(string uri, HttpContent content) where T : new()
        {
            return await ProcessWebRequestResponse<T>("POST", uri, content).ConfigureAwait(false);
        }

        public async Task PutHttpAsync(string uri, HttpContent content)
        {
            await ProcessWebRequest("PUT", uri, content).ConfigureAwait(false);
        }

        public async Task<T> PutHttpResponseAsync<T>(string uri, HttpContent content) where T : new()
        {
            return await ProcessWebRequestResponse<T>("PUT", uri, content).ConfigureAwait(false);
        }

        public async Task DeleteHttpAsync(string uri)
        {
            await ProcessWebRequest("DELETE", uri, null).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Maps a failed response to an exception and always throws unless the status is a success.
        /// The body is read synchronously by blocking on the stream task, and is decoded as UTF-8.
        /// </summary>
        private void HandleUnsuccessfulResponse(HttpResponseMessage response, string uri)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }
            
            string responseContent;
            
            using (var stream = response.Content.ReadAsStreamAsync().Result)
            {
                responseContent = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            }

            Exception ex;
            
            // A reason phrase containing "Payment Required" under a status other than 402 becomes
            // a plain Exception with the subscription text. A real 402 gets the same text as a
            // HandledException in the switch.
            if (response.ReasonPhrase != null
                && response.ReasonPhrase.Contains("Payment Required")
                && response.StatusCode != HttpStatusCode.PaymentRequired)
            {
                ex = new Exception("Your subscription is not valid for this product. Please contact Brightpath Software to update your subscription.");
            }
            else
            {
                // 400 and 402 become HandledException; the repositories rethrow those unwrapped.
                // 404 and 401 carry the raw body as the message. A 500 uses a generic message, and
                // its body is kept only in Data.
                switch (response.StatusCode) {
                    case HttpStatusCode.NotFound:
                        ex = new Exception(responseContent);
                        break;
                    case HttpStatusCode.Unauthorized:
                        ex = new Exception(responseContent);
                        break;
                    case HttpStatusCode.BadRequest:
                        ex = new HandledException(responseContent);
                        break;
                    case HttpStatusCode.InternalServerError:
                        ex = new Exception("Server error. Please contact support");
                        break;
                    case HttpStatusCode.PaymentRequired:
                        ex = new HandledException("Your subscription is not valid for this product. Please contact Brightpath Software to update your subscription.");
                        break;
                    default:
                        ex = new Exception(response.ReasonPhrase);
                        break;
                }
            }
            
            // Attaches request details to the exception's Data so loggers can see the URI, status
            // and full body.
            ex.Data.Add("Uri", uri);
            ex.Data.Add("StatusCode", response.StatusCode);
            ex.Data.Add("ReasonPhrase", response.ReasonPhrase);
            ex.Data.Add("ResponseContent", responseContent);
            throw ex;
        }

        /// <summary>
        /// The null check throws inside the try, so its own catch wraps it. A body of "null" for
        /// type X therefore ends as "Failed to deserialise web response into type of X,
        /// Deserialization of X returned a null object".
        /// </summary>
        private T ConvertWebResponse<T>(HttpResponseMessage response)
        {
            using (var stream = response.Content.ReadAsStreamAsync().Result)
            {
                var value = new StreamReader(stream, Encoding.UTF8).ReadToEnd();

                try
                {
                    var obj = JsonConvert.DeserializeObject<T>(value);

                    if (obj == null) throw new Exception("Deserialization of " + typeof(T).Name + " returned a null object");
                    
                    return obj;
                }
                catch (Exception e)
                {
                    throw new Exception(
                        "Failed to deserialise web response into type of " + typeof(T).Name + ", " + e.Message, e);
                }
            }
        }

        /// <summary>
        /// Builds an authorised JSON client or throws. The branches are checked in order: not
        /// logged in, token failure, then the MFA claims.
        /// </summary>
        private async Task<HttpClient> GetHttpClient()
        {
            var client = new HttpClient
            {
                BaseAddress = new Uri(_config.ApiBaseUrl)
            };

            // Not logged in: throws a HandledException with the licensing service's current
            // message.
            if (Licensing.Service.IsLoggedIn)
            {
                var token = await Licensing.Service.GetTokenAsync();

                if (token.IsSuccess)
                {
                    var claims = Licensing.Service.GetClaims(token.AccessToken);

                    // Only a token whose "amr" claim equals "mfa" is accepted; it is sent as a
                    // Bearer Authorization header.
                    var amrClaim = claims.FirstOrDefault(c => c.Type == "amr");
                    if (amrClaim?.Value == "mfa")
                    {
                        client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token.AccessToken}");
                    }
                    else
                    {
                        // Separates users who have MFA enabled but did not use it
                        // (NotSignedInWithMfaException) from users without MFA (NoMfaException).
                        // LicensingService.ProcessError handles each one differently.
                        var hasMfaEnabledClaim = claims.FirstOrDefault(c => c.Type == "mfa_enabled");

                        if (hasMfaEnabledClaim?.Value == "true")
                        {
                            throw new NotSignedInWithMfaException();
                        }

                        throw new NoMfaException();
                    }
                }
                else
                {
                    // A failed token refresh becomes a HandledException, with the token's error
                    // text followed by a prompt to log in again.
                    throw new HandledException(token.ErrorMessage + ", please attempt to login again.");
                }
            }
            else
            {
                throw new HandledException(Licensing.Service.LicenseMessage);
            }

            // Asks the server for JSON, which ConvertWebResponse then deserializes.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            return client;
        }
    }
}
