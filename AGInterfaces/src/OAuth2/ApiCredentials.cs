/*
 * Keeps the signed-in user's OAuth tokens as static state, stores them under a registry key and
 * gets new ones when needed. CheckToken calls AutenticaAsync when there is no usable token.
 * AutenticaAsync reads the stored credentials through Credencial_Ler and refreshes them through
 * apiClientAuth.TokenRefresh when they have expired. When none are stored, it opens an embedded
 * browser on the authorize address and exchanges the returned code through TokenGenerate. New
 * tokens go to the registry through Credencial_Salvar and into _apiCredentials, and CheckToken
 * then gives apiClient a JWT authenticator. UseStore, Credencial_Limpar and Logout reset this
 * shared state.
 */
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Teltano.TRIMBLE.AgAPI;
using RestSharp;
using NetTopologySuite.Geometries;
using System.Globalization;
using AGInterfaces.Models;

namespace AGInterfaces.OAuth2
{
    public class ApiCredentials
    {
        /// <summary>
        /// client_id que se obtém na URL https://developer.trimbleag.com/
        /// O client_id é usado em dois contextos: No serviço de Autenticação na Api Publica
        /// </summary>
        internal string ClientId { get; set; }
        /// <summary>
        /// O cliente_secret é fornecido apenas aos aplicativos que podem manter com segurança a sua confidencialidade e usado somente no serviço de Autenticação na Api Pública
        /// </summary>
        internal string ClientSecret { get; set; }
        /// <summary>
        /// Token de acesso; escopo de acesso a recursos
        /// </summary>
        public string AccessToken { get; set; }
        /// <summary> 
        /// O token de atualização ajuda a atualizar o token de acesso
        /// </summary>
        public string RefreshToken { get; set; }
        /// <summary>
        /// Tempo de vida do token
        /// </summary>
        public DateTime ExpireToken { get; set; }
        /// <summary>
        /// Token contendo id do usuário
        /// </summary>
        public string IdToken { get; set; }

        /// <summary>
        /// A new instance copies the static client id and secret when it is built. It starts with
        /// empty tokens and DateTime.MinValue as expiry, which is already past, so CheckToken
        /// treats a fresh instance as needing sign-in.
        /// </summary>
        public ApiCredentials()
        {
            ClientId = _clientId;
            ClientSecret = _clientSecret;
            AccessToken = string.Empty;
            RefreshToken = string.Empty;
            ExpireToken = new DateTime();
            IdToken = string.Empty;
        }

        /// <summary>
        /// Client for data requests. CheckToken gives it a JWT authenticator, and AutenticaAsync
        /// clears that after a refresh so the new token gets installed. While it is null,
        /// CheckToken returns without setting anything up.
        /// </summary>
        public static ApiClient apiClient;
        /// <summary>
        /// Client used only for the token exchange. AutenticaAsync dereferences it in both the
        /// sign-in path and the refresh path, so it has to be assigned before that runs.
        /// </summary>
        public static ApiClient apiClientAuth;
        public static Serializer serializer = new Serializer();
        /// <summary>
        /// Credentials in use, shared by CheckToken, Logout and the sign-in flow. Each successful
        /// AutenticaAsync replaces them, and UseStore and Credencial_Limpar reset them.
        /// </summary>
        public static ApiCredentials _apiCredentials = new ApiCredentials();
        /// <summary>
        /// Full registry key name, hive included, as Registry.GetValue and SetValue expect. Every
        /// stored token is a named value under it.
        /// </summary>
        public static string _regPath = @"HKEY_CURRENT_USER\Teltano\TRIMBLE";


        public static string _clientId = "YOUR_CLIENT_ID";
        public static string _clientSecret = "YOUR_CLIENT_SECRET";
        public static string _appName = "AgroCAD";

        public static string _URL_Callback = "https://login.example/auth/trimble_login";
        public static string _URL_Logout = "https://login.example/auth/trimble_logout";
        /// <summary>
        /// Stored already percent-encoded, because MontaURL inserts values without escaping.
        /// </summary>
        public static string _URL_Redirect = "https%3A%2F%2Flogin.example%2Fauth%2Ftrimble_redirect";

        /// <summary>
        /// Extra authorize parameters. A key already present in _AuthParams keeps its built-in
        /// value.
        /// </summary>
        public static Dictionary<string, string> _AuthAdditionalParams = null;
        static Dictionary<string, string> _AuthParams = new Dictionary<string, string>()
        {
            {"scope", _appName + " " +"openid" },
            {"response_type", _response_type},
            {"redirect_uri", _URL_Callback },
            {"client_id", _clientId }
        };
        public static string _response_type = "code";
        public static string _scope = _appName + " " + "openid";
        /// <summary>
        /// Both are sent with the authorize request only when they are not empty.
        /// </summary>
        public static string _state = null;
        public static string _audience = null;

        /// <summary>
        /// Points the sign-in at one cloud's credential store (TAS and TAP keep their own). The
        /// credentials and clients in memory belong to the store they came from: a change drops them.
        /// </summary>
        public static void UseStore(string regPath)
        {
            // Calling with the current path does nothing, so the existing clients and tokens stay.
            if (_regPath != regPath)
            {
                _regPath = regPath;
                _apiCredentials = new ApiCredentials();
                apiClient = apiClientAuth = null;
            }
        }

        public static string CreateGuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Returns null when no access token results, for example when the browser closes without a
        /// code. Exceptions reach the caller.
        /// </summary>
        public static async Task<ApiCredentials> AutenticaAsync()
        {
            var token = new Token();
            var saveOauth = false;
            var credentials = new ApiCredentials();
            try
            {
                // Null here means the registry holds no access token or no refresh token, which
                // sends the user to the browser.
                credentials = Credencial_Ler();
                if (credentials is null)
                {
                    credentials = new ApiCredentials();
                    // The authorize parameters are rebuilt on each sign-in, so the current _state,
                    // _audience and additional values are picked up.
                    _AuthParams = new Dictionary<string, string>()
                    {
                        {"client_id", _clientId },
                        {"redirect_uri", _URL_Callback  },
                        {"response_type", _response_type},
                        {"scope", _scope}
                    };
                    if (!string.IsNullOrEmpty(_state))
                    {
                        _AuthParams.Add("state", _state);
                    }
                    if (!string.IsNullOrEmpty(_audience))
                    {
                        _AuthParams.Add("audience", _audience);
                    }   
                    if (_AuthAdditionalParams != null)
                    {
                        foreach (var item in _AuthAdditionalParams)
                        {
                            if (!_AuthParams.ContainsKey(item.Key))
                            {
                                _AuthParams.Add(item.Key, item.Value);
                            }
                        }
                    }
                    var qParams = _AuthParams;
                    var url = ApiClient.MontaURL(ApiURLs._baseAuth + ApiURLs._authorizeUrl, qParams);
                    var a1 = new Teltano.Utils.Browser(_appName, @"C:\Teltano\AgEngine\WebView2", null, "en")
                    {
                        url = url
                    };
                    // ShowDialog blocks until the window closes, and the code is read from the
                    // dialog afterwards. UserClosed tells a cancel by the user apart from a page
                    // that gave no code.
                    a1.ShowDialog();
                    string code = a1.cod;
                    if (!a1.UserClosed && string.IsNullOrEmpty(code))
                    {
                        //Refaz a janela se ela não foi fechada pelo usuário e não tiver código na primeira vez
                        //Isto acontece geralmente em tela de consentimento do serviço, que não permite ser lida pelo browser 
                        a1.ClearAutofillData();
                        a1 = new Teltano.Utils.Browser(_appName, @"C:\Teltano\AgEngine\WebView2", null, "en")
                        {
                            url = url
                        };
                        a1.ShowDialog();
                        code = a1.cod;
                    }
                    // Without a code no token request is made. token keeps its initial values, and
                    // the AccessToken check below decides the result.
                    if (!string.IsNullOrEmpty(code))
                    {
                        token = await apiClientAuth.TokenGenerate(code);
                        saveOauth = true;
                    }
                }
                else
                {
                    // Stored credentials become current at once, before any refresh, so
                    // _apiCredentials holds the stored values even if the refresh below throws.
                    _apiCredentials = credentials;
                    token.AccessToken = credentials.AccessToken;
                    token.RefreshToken = credentials.RefreshToken;
                    token.IdToken = credentials.IdToken;

                    // Expired stored tokens are refreshed. Unexpired ones are used as read and are
                    // not written back, since saveOauth stays false.
                    if (credentials.ExpireToken < DateTime.Now)
                    {
                        var tokenRefresh = apiClientAuth.TokenRefresh(token).Result;

                        token.AccessToken = tokenRefresh.AccessToken;
                        // When the reply has no refresh token or id token, the stored one is kept,
                        // so the next refresh still has a token to send.
                        if (tokenRefresh.RefreshToken != null)
                        {
                            token.RefreshToken = tokenRefresh.RefreshToken;
                        }
                        token.Expiration = tokenRefresh.Expiration;
                        if (tokenRefresh.IdToken != null)
                        {
                            token.IdToken = tokenRefresh.IdToken;
                        }

                        saveOauth = true;
                        // Removing the old JWT authenticator lets CheckToken install one that
                        // carries the new access token.
                        if (apiClient?.client?.Authenticator != null)
                        {
                            apiClient.client.Authenticator = null;
                        }
                    }
                }
                if (token.AccessToken is null)
                {
                    return null;
                }
                credentials.AccessToken = token.AccessToken;
                credentials.RefreshToken = token.RefreshToken;
                credentials.IdToken = token.IdToken;
                if (saveOauth)
                {
                    // Expiry counts from now. Example: Expiration 3600 at 10:00:00 gives 11:00:00
                    // in memory, while Credencial_Salvar stores about 10:59:59.
                    credentials.ExpireToken = DateTime.Now.AddSeconds(token.Expiration);
                    Credencial_Salvar(token);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            _apiCredentials = credentials;
            return credentials;
        }

        /// <summary>
        /// A caller can await it, so that a request starts only after sign-in or refresh, and
        /// errors rethrown here reach the caller.
        /// </summary>
        public static async Task CheckToken()
        {
            try
            {
                if (apiClient is null || _apiCredentials is null || string.IsNullOrEmpty(_apiCredentials?.AccessToken) || _apiCredentials?.ExpireToken < DateTime.Now)
                {
                    await AutenticaAsync();
                }
                // The same test is run after sign-in. If it still fails, for example because the
                // user cancelled or apiClient was never assigned, the method returns quietly
                // instead of throwing.
                if (apiClient is null || _apiCredentials is null || string.IsNullOrEmpty(_apiCredentials?.AccessToken) || _apiCredentials?.ExpireToken < DateTime.Now)
                {
                    return;
                }
                // An existing authenticator is kept. Only a null one, as left by a refresh in
                // AutenticaAsync, gets the current token.
                if (apiClient.client.Authenticator is null)
                {
                    apiClient.client.Authenticator = new JwtAuthenticator(_apiCredentials.AccessToken);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes each token as a named value under _regPath. The expiry is stored one second early
        /// as an invariant-culture string, the form Credencial_Ler parses back. A null refresh
        /// token leaves the stored one in place, while empty strings, as from Credencial_Limpar,
        /// overwrite it.
        /// </summary>
        internal static void Credencial_Salvar(Token token)
        {
            try
            {
                var accessToken = token.AccessToken;
                var refreshToken = token.RefreshToken;
                var expiration = token.Expiration;
                var expDateTime = DateTime.Now.AddSeconds(expiration - 1);
                var idToken = token.IdToken;
                string credRegKey = _regPath;
                Registry.SetValue(credRegKey, "AccessToken", accessToken);
                if (refreshToken != null)
                {
                    Registry.SetValue(credRegKey, "RefreshToken", refreshToken);
                }
                Registry.SetValue(credRegKey, "Expire", expDateTime.ToString(CultureInfo.InvariantCulture));
                Registry.SetValue(credRegKey, "IdToken", idToken);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns null when the access token or the refresh token is missing or empty, so both are
        /// needed to skip the browser sign-in. Registry.GetValue gives null for a missing key and
        /// the supplied default for a missing value, and both count as empty. A missing expiry
        /// becomes one minute ago, so such credentials go straight to the refresh path.
        /// </summary>
        internal static ApiCredentials Credencial_Ler()
        {
            try
            {
                string accessToken = string.Empty;
                string refreshToken = string.Empty;
                DateTime expToken = new DateTime();
                string idToken = string.Empty;
                string credRegKey = _regPath;

                object aToken = Registry.GetValue(credRegKey, "AccessToken", "");
                object rToken = Registry.GetValue(credRegKey, "RefreshToken", "");
                object eToken = Registry.GetValue(credRegKey, "Expire", "");
                object iToken = Registry.GetValue(credRegKey, "IdToken", "");
                if (aToken != null)
                {
                    accessToken = aToken.ToString();
                }
                if (rToken != null)
                {
                    refreshToken = rToken.ToString();
                }
                if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken))
                {
                    return null;
                }

                if (iToken != null)
                {
                    idToken = iToken.ToString();
                }
                if (!string.IsNullOrEmpty(eToken?.ToString() ?? ""))
                {
                    expToken = Convert.ToDateTime(eToken, CultureInfo.InvariantCulture);
                }
                else
                {
                    expToken = DateTime.Now.Subtract(new TimeSpan(0, 1, 0));
                }

                return new ApiCredentials
                {
                    AccessToken = accessToken,
                    RefreshToken = refreshToken,
                    ExpireToken = expToken,
                    IdToken = idToken
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites the stored tokens with empty strings and an expiry one second before now. The
        /// next Credencial_Ler then returns null and a fresh sign-in is needed. The in-memory
        /// credentials are reset too.
        /// </summary>
        public static void Credencial_Limpar()
        {
            Credencial_Salvar(new Token
            {
                AccessToken = "",
                RefreshToken = "",
                Expiration = 0,
                IdToken = ""
            });
            _apiCredentials = new ApiCredentials();
        }

        /// <summary>
        /// Opens the platform's third-party authorization page in the external browser; nothing
        /// waits for the result or reads it.
        /// </summary>
        public static void AuthorizeOrgs()
        {
            var qParams = new Dictionary<string, string>()
                {
                    {"clientid", _clientId },
                    {"redirectionUrl", _URL_Redirect},
                };
            var url = ApiClient.MontaURL(ApiURLs._basePlatformUrl + ApiURLs._organizationsAuth, qParams);
            Teltano.Utils.TeltanoIO.OpenURL(url);
        }

        /// <summary>
        /// Falls back to the stored id token when memory has none; without one it returns and
        /// clears nothing. The logout address is built before Credencial_Limpar replaces
        /// _apiCredentials, because the address needs the id token as a hint.
        /// </summary>
        public static void Logout()
        {
            if (string.IsNullOrEmpty(_apiCredentials?.IdToken))
            {
                _apiCredentials = Credencial_Ler();
            }
            if (string.IsNullOrEmpty(_apiCredentials?.IdToken))
            {
                return;
            }

            var qParams = new Dictionary<string, string>()
                {
                    {"id_token_hint", _apiCredentials.IdToken },
                    {"post_logout_redirect_uri", _URL_Logout },
                };
            var url = ApiClient.MontaURL(ApiURLs._baseAuth + ApiURLs._logoutUrl, qParams);
            Credencial_Limpar();
            Teltano.Utils.TeltanoIO.OpenURL(url);
        }
    }
}
