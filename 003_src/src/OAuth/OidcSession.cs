/*
 * Runs OpenID Connect sign-in on top of OAuthSession. DiscoverService fills the endpoint URIs,
 * issuer and key set from the authority's discovery document, and the later steps depend on them.
 * After a token reply, ProcessTokenReply copies identity claims and checks iss, aud and azp.
 * GetUserInfo fetches extra claims, checks their subject and merges them into responseData.
 * CheckAccessLevel maps token state and error levels onto 0, 1 or 2. Logout goes through the
 * browser to the end-session endpoint, and ObtainPermissionForTicket trades a permission ticket
 * for a new access token.
 */
using IdentityModel;
using IdentityModel.Client;
using IdentityModel.Jwk;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Log;
using VelriRen.Session;

namespace PeldeVan.OAuth
{
    public class OidcSession : OAuthSession
    {
        /// <summary>
        /// These hide the base-class constants, so comparisons in this class use 1 and 2.
        /// </summary>
        public new const int ACCESS_LEVEL_LONG = 1;
        public new const int ACCESS_LEVEL_SHORT = 2;

        /// <summary>
        /// Filled from the discovery document. Here it is only checked for presence and counted for
        /// the log.
        /// </summary>
        private JsonWebKeySet keySet;

        ///<summary>URL of the identity provider (authority)</summary>
        public string AuthorityUri { get; set; }
        ///<summary>URL of the UserInfo service</summary>
        public string UserInfoUri { get; set; }
        ///<summary>the identity provider name (from iss claim)</summary>
        public string IssuerName { get; set; }

        public OidcSession(string name, IDataHandle stateReg, Logger l) : 
            base(name, stateReg, l) {}

        /// Access levels:<br />
        /// 0 : no session, can't submit transactions<br />
        /// &lt;=1 : expired session or can't contact IAM, but may be OK for reading local data<br />
        /// ==2 : good session, valid token. Can submit transactions<br />
        protected override int CheckAccessLevel(int errorLevel = 0)
        {
            // With an error level, a short-level error on a session already at level 2 drops it to
            // 1. Any error level of 1 or less gives 0, and anything else keeps AccessLevel. For
            // example, error 2 with AccessLevel 1 skips both branches and stays at 1.
            if (errorLevel > 0)
            {
                if (errorLevel == ACCESS_LEVEL_SHORT && AccessLevel == ACCESS_LEVEL_SHORT)
                {
                    return ACCESS_LEVEL_LONG;
                }
                else if (errorLevel <= ACCESS_LEVEL_LONG)
                {
                    return 0;
                }
                else
                {
                    return AccessLevel;
                }
            }
            else
            {
                // Without an error level, a token, user ID and full name are all required. An
                // expired token gives 1 and a current token gives 2.
                if (accessToken == null || UserId == null || UserFullname == null)
                {
                    return 0;
                }
                else if (accessTokenExpiration < DateTimeOffset.Now)
                {
                    return ACCESS_LEVEL_LONG;
                }
                else
                {
                    return ACCESS_LEVEL_SHORT;
                }
            }       
        }

        /// <summary>
        /// Token values are appended exactly as stored. If iat and expires_in are absent the result
        /// reads { "accessToken": "A", "refreshToken": "R", "issuedAt": 0, "expiresIn": 0 }.
        /// </summary>
        public override string GetCredentialString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{ \"accessToken\": \"");
            sb.Append(accessToken);
            sb.Append("\", \"refreshToken\": \"");
            sb.Append(refreshToken);
            sb.Append("\", \"issuedAt\": ");
            sb.Append(data.GetLong("iat", 0));
            sb.Append(", \"expiresIn\": ");
            sb.Append(data.GetLong("expires_in", 0));
            sb.Append(" }");
            return sb.ToString();
        }

        public async override Task<LogEvent> DoRefreshAsync()
        {
            // Without the REF_BASE_INF flag there is nothing to refresh, and null tells the caller
            // no error occurred.
            if (!statusFlags.HasFlag(SessionState.REF_BASE_INF))
            {
                return null;
            }
            errorAccLev = ACCESS_LEVEL_SHORT;
            var result = await DoRefresh();
            if (result == null || result.Code == 3)
            {
                // If no refresh token stored, go straight to prompt for login - "not an error"
                return null;
            }
            return result;
        }

        /// Retrieve OIDC Discovery Document during authentication 
        protected override async Task<LogEvent> DiscoverService(CancellationToken ct)
        {
            log.Debug("Get OIDC configuration from $", AuthorityUri);
            // IdentityModel fetches the discovery document together with its JSON Web Key Set in
            // one call.
            var response = await client.GetDiscoveryDocumentAsync(AuthorityUri, ct);
            if (response.IsError)
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    IsError = true,
                    Category = response.ErrorType.ToString(),
                    Event = "Error getting discovery document: $",
                    Content = response.Error,
                    Exception = response.Exception
                };
            }
            // Received document, need to parse claims and individual URLs
            IssuerName = response.Issuer;
            keySet = response.KeySet;
            AuthorizeUri = response.AuthorizeEndpoint;
            TokenUri = response.TokenEndpoint;
            // The end-session endpoint is stored as RevokeUri, which RevokeToken opens in the
            // browser for logout.
            RevokeUri = response.EndSessionEndpoint;
            UserInfoUri = response.UserInfoEndpoint;

            LogEvent logEvent = new LogEvent("Retrieved OIDC configuration");
            // Checks run in order and report only the first missing item. UserInfoUri is not
            // required. On success the "Retrieved OIDC configuration" event is returned rather
            // than null.
            if (IssuerName == null || IssuerName.Length == 0)
            {
                logEvent.Event = "OIDC configuration is missing IssuerName";
                logEvent.IsError = true;
            }
            else if (keySet == null)
            {
                logEvent.Event = "OIDC configuration is missing JSON Web Key Set";
                logEvent.IsError = true;
            }
            else if (AuthorizeUri == null || AuthorizeUri.Length == 0)
            {
                logEvent.Event = "OIDC configuration is missing authorization endpoint URI";
                logEvent.IsError = true;
            }
            else if (TokenUri == null || TokenUri.Length == 0)
            {
                logEvent.Event = "OIDC configuration is missing token endpoint URI";
                logEvent.IsError = true;
            }
            else
            {
                log.Info("Successfully retrieved OIDC configuration from issuer $", IssuerName);
                log.Debug("Loaded # keys from $", response.JwksUri, keySet.Keys.Count);
            }
            return logEvent;
        }

        protected override string CreateTokenRequest(AuthorizeResponse authResponse)
        {
            // Authorization-code exchange with the PKCE verifier. Only the redirect URI is
            // URL-encoded; the code and verifier are inserted as they are.
            return string.Format("grant_type=authorization_code&code={0}&redirect_uri={1}&code_verifier={2}",
                authResponse.Code, WebUtility.UrlEncode(RedirectUri), codeVerifier);
        }

        /// <summary>
        /// Returns null on success and an error event otherwise. The UserInfo endpoint must already
        /// be known from discovery.
        /// </summary>
        protected override async Task<LogEvent> GetUserInfo(CancellationToken ct)
        {
            log.Info("Get UserInfo from $", UserInfoUri);
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, UserInfoUri);
            // Uses the access token from the fresh token reply in responseData, not the stored
            // session token.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", responseData.GetString("access_token"));
            HttpResponseMessage response = await client.SendAsync(request, ct);
            string json = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    IsError = true,
                    Event = "HTTP UserInfo request failed with code #: $",
                    Content = json,
                    Code = (int)response.StatusCode
                };
            }
            if (log.IsLevel(Logger.LOG_TRACE)) log.Log(Logger.LOG_TRACE, json);
            MemoryStream stream = new MemoryStream(new UTF8Encoding().GetBytes(json));
            // Parsed claims go under the root name "claims", the same name used for the token
            // claims in responseData. All parse errors are logged, but only the first is returned.
            dralavanSer.SetRootName("claims");
            ParseResult result = dralavanSer.DeSerialize(new StreamReader(stream));
            if (result.Errors.Count > 0)
            {
                foreach (LogEvent e in result.Errors)
                {
                    log.Warn(e.Event);
                }
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    Event = "Errors parsing claims JSON",
                    Content = result.Errors[0].Event,
                    IsError = true
                };
            }
            log.Debug("Got UserInfo, parsed # claims", null, result.Data.ChildCount);
            BasicHandle infoClaims = new BasicHandle(result.Data);
            IDataHandle tokenClaims = responseData.GetHandle("claims");
            // A UserInfo reply for a different subject is rejected before anything is merged.
            if (infoClaims.GetString("sub") != tokenClaims.GetString("sub"))
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    Event = "UserInfo sub does not match token sub",
                    IsError = true
                };
            }
            // Success, so merge with main response data
            responseData.MergeNode(result.Data);
            // The SET_ON flag is set and committed only after a successful merge.
            statusFlags.SetFlag(SessionState.SET_ON);
            statusFlags.Commit();
            return null;
        }

        protected override LogEvent ProcessTokenReply()
        {
            LogEvent logEvent = base.ProcessTokenReply();
            // When the base class has already finished or failed, its event is returned without
            // any claim checks.
            if (IsDone(logEvent))
            {
                return logEvent;
            }
            int accLevel = 0;
            IDataHandle claims = responseData.GetHandle("claims");
            string newSub = claims.GetString("sub");
            // Signing in as a different subject from before sets the returned event code to
            // ACCESS_LEVEL_SHORT. A first sign-in, where UserId is null, leaves it at 0.
            if (UserId != null && UserId != newSub)
            {
                accLevel = ACCESS_LEVEL_SHORT;
            }
            UserId = newSub;
            Username = claims.GetString("preferred_username");
            UserFullname = claims.GetString("name");
            if (claims.GetString("iss") != IssuerName)
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    Event = "iss claim does not match issuer",
                    IsError = true
                };
            }
            // aud is read as a string, and ClientId only has to appear somewhere within it.
            if (!claims.GetString("aud").Contains(ClientId))
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    Event = "aud claim does not list client_id $",
                    Content = ClientId,
                    IsError = true
                };
            }
            // When azp is absent the default is ClientId, so the check passes. When it is present,
            // it must equal ClientId.
            if (claims.GetString("azp", ClientId) != ClientId)
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    Event = "azp claim invalid value $ (must be client_id)",
                    Content = claims.GetString("azp"),
                    IsError = true
                };
            }
            // Otherwise OK
            data.StartTransaction();
            // Only refresh_expires_in is copied from the reply into session data, inside a data
            // transaction.
            data.SetValue("refresh_expires_in", responseData.GetInt("refresh_expires_in"));
            data.CommitTransaction();
            return new LogEvent(null, "OK", null, accLevel);
        }

        protected override async Task<LogEvent> RevokeToken(CancellationToken ct)
        {
            // Logs out by opening the end-session URL in the app's Browser service, with the
            // post-logout redirect and the ID token as hint. Returns an error event when the
            // browser reports an error, "OK" on success, and null for any other result type.
            IBrowserService browser = (IBrowserService)DralavanApp.GetDralavanApp().GetAppService("Browser");
            // Start browser session, async
            RequestUrl urlGenerator = new RequestUrl(RevokeUri);
            Parameters urlParams = new Parameters();
            urlParams.Add(OidcConstants.EndSessionRequest.PostLogoutRedirectUri, RedirectUri);
            urlParams.Add(OidcConstants.EndSessionRequest.IdTokenHint, idToken);
            string requestUrl = urlGenerator.Create(urlParams);
            log.Debug("Launch browser with OAuth revoke request: $", requestUrl);
            BrowserResult result =  await browser.LaunchBrowserAsync(requestUrl, RedirectUri);
            if (result.IsError)
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    IsError = true,
                    Event = "Browser logout failed: $",
                    Content = result.Error
                };
            }
            else if (result.ResultType == BrowserResultType.Success)
            {
                log.Debug("Browser returned $", result.Response);
                return new LogEvent("OK");
            }
            return null;
        }

        protected async Task<string> ObtainPermissionForTicket(string ticket)
        {
            var form = new List<KeyValuePair<string, string>>();
            // UMA ticket grant sent to the token path built from AuthorityUri, using the current
            // access token and the fixed audience rpm_api.
            form.Add(new KeyValuePair<string, string>("grant_type", "urn:ietf:params:oauth:grant-type:uma-ticket"));
            form.Add(new KeyValuePair<string, string>("audience", "rpm_api"));
            form.Add(new KeyValuePair<string, string>("ticket", ticket));
            HttpRequestMessage request = new HttpRequestMessage
            {
                Headers =
                {
                    { "Authorization", "Bearer " + AccessToken }
                },
                Method = HttpMethod.Post,
                Content = new FormUrlEncodedContent(form),
                RequestUri = new Uri(AuthorityUri + "/protocol/openid-connect/token")
            };
            // This request runs without a cancellation token.
            HttpResponseMessage response = await client.SendAsync(request);
            var json = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                PeldeVan.Auth.AuthorizeResponse result = JsonConvert.DeserializeObject<PeldeVan.Auth.AuthorizeResponse>(json);
                // Only the new access token is returned; the other fields of the reply are
                // discarded.
                return result.AccessToken;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Failures are thrown instead of returned: 401 asks for re-authentication, 403
                // means no access, and every other status becomes "Internal error".
                throw new Exception("Need to re-authenticate");
            }
            else if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new Exception("No access");
            }
            throw new Exception("Internal error");
        }
    }
}
