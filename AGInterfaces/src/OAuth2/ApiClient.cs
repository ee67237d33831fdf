/*
 * Wraps two HTTP clients around one access token: an HttpClient fixed to the TAS base and a
 * RestSharp client on the caller's base address. Get<T> sends authorized GETs and reads the JSON
 * answer. MontaURL builds the query strings used across the sign-in code. TokenGenerate and
 * TokenRefresh post to the OAuth token endpoint, using HTTP Basic client credentials when the
 * client has no authenticator, and they store the last failure in exception before rethrowing it.
 */
using NetTopologySuite.Geometries;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime;
using System.Threading.Tasks;

namespace AGInterfaces.OAuth2
{
    public class ApiClient
    {
        /// <summary>
        /// RestSharp client for baseUrl. The sign-in code replaces its Authenticator, so the
        /// credentials a request carries depend on when it is sent.
        /// </summary>
        internal RestClient client;
        AGInterfaces.Models.Serializer serializer = new AGInterfaces.Models.Serializer();
        /// <summary>
        /// Last error caught by TokenGenerate or TokenRefresh, kept after the rethrow; each failure
        /// overwrites it and a success does not clear it.
        /// </summary>
        internal Exception exception;
        internal HttpClient httpClient;

        public ApiClient(ApiCredentials apiCredentials, string baseUrl)
        {

            // The HttpClient base is always the TAS base from ApiURLs, whatever baseUrl is; only
            // the RestSharp client uses baseUrl.
            httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(ApiURLs._baseApi);

            if (!string.IsNullOrEmpty(apiCredentials?.AccessToken))
            {
                // The header takes the token from the argument.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiCredentials.AccessToken);
            }

            client = new RestClient(baseUrl);

            if (!string.IsNullOrEmpty(apiCredentials?.AccessToken))
            {
                // With a token, requests send it as a bearer JWT. Without one the Authenticator
                // stays null, which lets the token methods install Basic authentication.
                client.Authenticator = new JwtAuthenticator(apiCredentials.AccessToken);
            }
        }

        /// <summary>
        /// GETs an absolute address with the bearer token and reads the JSON answer as T. A refused
        /// request throws the server's message with RestSharp's error inside, e.g. "Request failed
        /// with status code Forbidden".
        /// </summary>
        internal async Task<T> Get<T>(string url)
        {
            var response = await client.ExecuteGetAsync(new RestRequest(url)).ConfigureAwait(false);
            if (!response.IsSuccessful)
            {
                string message = null;
                try
                {
                    // An error body that is not JSON, or has no message field, leaves message
                    // null, and the fallbacks below apply.
                    message = (string)Newtonsoft.Json.Linq.JObject.Parse(response.Content)["message"];
                }
                catch (Exception) { }
                throw new Exception(message ?? response.ErrorMessage ?? response.StatusDescription, response.ErrorException);
            }
            return serializer.Deserialize<T>(response.Content);
        }

        /// <summary>
        /// Joins the query pairs as key=value with '&amp;' and does no escaping, so values must
        /// arrive already encoded. Example: ("/token", {a:"1", b:"2"}) gives "/token?a=1&amp;b=2".
        /// An empty dictionary adds "?" and the trim removes it again, which returns "/token". Null
        /// returns the address unchanged.
        /// </summary>
        internal static string MontaURL(string endpointUrl, Dictionary<string, string> queryParams = null)
        {
            var comp_url = endpointUrl;
            if (queryParams != null)
            {
                comp_url += "?";
                foreach (var q in queryParams)
                {
                    comp_url += q.Key + "=" + q.Value + "&";
                }
                comp_url = comp_url.Substring(0, comp_url.Length - 1);
            }

            return comp_url;
        }

        internal async Task<Token> TokenGenerate(string code)
        {
            // Basic credentials are added only when no authenticator is set, so a client built
            // with an access token sends its JWT instead.
            if (client.Authenticator is null)
            {
                client.Authenticator = new HttpBasicAuthenticator(ApiCredentials._clientId, ApiCredentials._clientSecret);
            }
            var client_request = new RestRequest(ApiURLs._baseAuth + ApiURLs._tokenUrl, Method.Post);

            client_request.AddHeader("Accept", "application/json");
            client_request.AddParameter("client_id", ApiCredentials._clientId, ParameterType.GetOrPost);
            // An empty secret is left out of the form body.
            if (!string.IsNullOrEmpty(ApiCredentials._clientSecret))
            {
                client_request.AddParameter("client_secret", ApiCredentials._clientSecret, ParameterType.GetOrPost);
            }
            client_request.AddParameter("code", code, ParameterType.GetOrPost);
            client_request.AddParameter("redirect_uri", ApiCredentials._URL_Callback, ParameterType.GetOrPost);
            client_request.AddParameter("grant_type", "authorization_code", ParameterType.GetOrPost);

            try
            {
                // This blocks on the task. When the task faults, the error arrives wrapped, so the
                // catch rethrows the InnerException when there is one.
                var post_response = client.PostAsync(client_request).Result;
                string content1 = post_response?.Content;

                if (!string.IsNullOrEmpty(content1))
                {
                    return serializer.Deserialize<Token>(content1);
                }
                // An empty body returns null instead of throwing.
                return default;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    exception = ex.InnerException;
                }
                else
                {
                    exception = ex;
                }
                throw exception;
            }
        }

        /// <summary>
        /// Exchanges token.RefreshToken for new tokens, with the same choice of authentication as
        /// TokenGenerate. Here client_secret is always sent in the body, and a fixed tenantDomain
        /// is added. The reply may leave out a refresh token or id token; AutenticaAsync then keeps
        /// the old ones.
        /// </summary>
        internal async Task<Token> TokenRefresh(Token token)
        {
            if (client.Authenticator is null)
            {
                client.Authenticator = new HttpBasicAuthenticator(ApiCredentials._clientId, ApiCredentials._clientSecret);
            }
            var client_request = new RestRequest(ApiURLs._baseAuth + ApiURLs._tokenUrl, Method.Post);
            client_request.AddParameter("grant_type", "refresh_token", ParameterType.GetOrPost);
            client_request.AddParameter("client_id", ApiCredentials._clientId, ParameterType.GetOrPost);
            client_request.AddParameter("client_secret", ApiCredentials._clientSecret, ParameterType.GetOrPost);

            client_request.AddParameter("refresh_token", token.RefreshToken, ParameterType.GetOrPost);
            client_request.AddParameter("tenantDomain", "trimble.com", ParameterType.GetOrPost);

            try
            {
                var post_response = client.PostAsync(client_request).Result;
                string content1 = post_response?.Content;

                if (!string.IsNullOrEmpty(content1))
                {
                    return serializer.Deserialize<Token>(content1);
                }

                return default;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    exception = ex.InnerException;
                }
                else
                {
                    exception = ex;
                }
                throw exception;
            }
        }
    }
}
