/*
 * Runs an OAuth 2 public-client session over SessionAuth's status flags and session data. A login
 * runs DoLoginAsync, then Authorize, which does discovery, a browser round trip with PKCE and
 * state, then RequestToken and ProcessTokenReply, and ends in SessionOn. A refused token runs
 * AccessError, then DoRefresh, RefreshTokens and RequestToken, and again SessionOn on success or a
 * lowered AccessLevel on failure. The tokens, their expiration and the claims are kept in fields,
 * mirrored to SecureStorage under keys prefixed by Name, and read back by LoadCredentials.
 * LoadCredentials must run while the session is off, and each login, logout and refresh replaces
 * the one cancellation source that CancelAsync cancels.
 */
using IdentityModel;
using IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Session;
using VelriRen.Util;
using Xamarin.Essentials;

namespace PeldeVan.OAuth
{
    /// <summary>
    /// OAuth 2 session of a public client: authorization code flow with PKCE in the app's browser service,
    /// token refresh, the tokens kept in SecureStorage, and logout. The protocol steps (discovery, token
    /// request, user info, revoke) are done by the derived session.
    /// </summary>
    public abstract class OAuthSession : SessionAuth
    {
        /// <summary>
        /// CheckAccessLevel gives 0 without an access token, ACCESS_LEVEL_LONG when the access
        /// token has expired, and ACCESS_LEVEL_SHORT when it has not.
        /// </summary>
        public const int ACCESS_LEVEL_LONG = 1;
        public const int ACCESS_LEVEL_SHORT = 2;

        /// <summary>
        /// Appended to Name like the base class's SEC_* keys, so two sessions with different names
        /// keep separate stored credentials.
        /// </summary>
        public const string SEC_ID_TOKEN = "_idtok";

        protected HttpClient client;
        protected string accessToken;
        protected string refreshToken;
        protected string idToken;
        protected string codeVerifier;
        /// <summary>
        /// DateTimeOffset.MaxValue when the token reply had no positive expires_in, and MinValue
        /// after SetOff.
        /// </summary>
        protected DateTimeOffset accessTokenExpiration;
        ///<summary>the last token reply, with the id_token claims in the child "claims"</summary>
        protected IDataHandle responseData;
        protected JsonSerializer dralavanSer;
        ///<summary>level of the failed attempt, the access level drops below it if the refresh fails</summary>
        protected int errorAccLev;

        /// <summary>
        /// Kept across token replies, so a refresh reply without an id_token still gets the claims
        /// of the last one.
        /// </summary>
        private DataGroupNode claims;
        /// <summary>
        /// Replaced by each login, logout and refresh, so CancelAsync cancels only the latest of
        /// them.
        /// </summary>
        private CancellationTokenSource cancelSource;
        /// <summary>
        /// The refresh in progress, which concurrent DoRefresh callers share.
        /// </summary>
        private Task<LogEvent> refreshTask;
        /// <summary>
        /// The access token that a refresh started by AccessError produced; if the API refuses that
        /// same token, AccessError does not refresh again.
        /// </summary>
        private string errorRefreshedToken;

        ///<summary>session name, prefix of the SecureStorage keys</summary>
        public string Name { get; }
        public string ClientId { get; set; }
        public string Scope { get; set; }
        public string RedirectUri { get; set; }
        ///<summary>authorization endpoint (opened in the browser)</summary>
        public string AuthorizeUri { get; set; }
        ///<summary>token endpoint</summary>
        public string TokenUri { get; set; }
        ///<summary>endpoint that ends the session at the provider</summary>
        public string RevokeUri { get; set; }

        public OAuthSession(string name, IDataHandle stateReg, Logger l) :
            base(stateReg, l)
        {
            Name = name;
            // One HttpClient serves every token request of this session.
            client = new HttpClient();
            dralavanSer = new JsonSerializer();
        }

        public override string AccessToken
        {
            get { return accessToken; }
            set { accessToken = value; }
        }

        public override DateTimeOffset Expiration
        {
            get { return accessTokenExpiration; }
        }

        /// Look up the provider's endpoints (AuthorizeUri, TokenUri, RevokeUri)
        protected abstract Task<LogEvent> DiscoverService(CancellationToken ct);

        /// Form body of the token request for the authorization code in authResponse
        protected abstract string CreateTokenRequest(AuthorizeResponse authResponse);

        /// Complete the session data after a login, null if OK
        protected abstract Task<LogEvent> GetUserInfo(CancellationToken ct);

        /// End the session at the provider
        protected abstract Task<LogEvent> RevokeToken(CancellationToken ct);

        /// Access level from the tokens, or with errorLevel &gt; 0 the level left when an attempt needing
        /// errorLevel failed
        protected virtual int CheckAccessLevel(int errorLevel = 0)
        {
            if (errorLevel > 0)
            {
                // Example: AccessLevel 2 and errorLevel 2 give min(2, 1) = 1, and errorLevel 1
                // gives 0, so the level ends below the level that failed.
                return Math.Min(AccessLevel, errorLevel - 1);
            }
            if (accessToken == null)
            {
                return 0;
            }
            // An expired token still counts as level 1, because a refresh may renew it.
            return accessTokenExpiration < DateTimeOffset.Now ? ACCESS_LEVEL_LONG : ACCESS_LEVEL_SHORT;
        }

        /// True if the result ends the step
        protected virtual bool IsDone(LogEvent le)
        {
            // Only error events end a step, so null (success) and non-error events such as codes 1
            // and 3 let the caller go on.
            return le != null && le.IsError;
        }

        /// Take the tokens and the id_token claims from responseData, null if OK
        protected virtual LogEvent ProcessTokenReply()
        {
            // Reads responseData, so RequestToken or LoadCredentials must have set it first.
            string error = responseData.GetString("error", null);
            if (error != null)
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    IsError = true,
                    Event = "Token reply error $",
                    Content = error + " " + responseData.GetString("error_description", "")
                };
            }
            string newToken = responseData.GetString("access_token", null);
            // A reply without token_type counts as a bearer reply, and the type is compared
            // case-insensitively.
            string tokenType = responseData.GetString("token_type", OidcConstants.TokenResponse.BearerTokenType);
            if (newToken == null || !tokenType.Equals(OidcConstants.TokenResponse.BearerTokenType, StringComparison.OrdinalIgnoreCase))
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    IsError = true,
                    Event = "Token reply has no bearer access token, type $",
                    Content = tokenType
                };
            }
            string newIdToken = responseData.GetString("id_token", null);
            if (newIdToken != null)
            {
                try
                {
                    // Decoded before idToken is assigned, so an id_token that fails to decode
                    // leaves the previous idToken and claims as they were.
                    claims = DecodeClaims(newIdToken);
                }
                catch (Exception e)
                {
                    return new LogEvent(null, "Invalid id_token: $", e, e.Message, 4);
                }
                idToken = newIdToken;
            }
            // A reply without id_token keeps the claims of the last one
            if (claims != null)
            {
                // Adds the claims to the new reply's data, so callers find them under the child
                // "claims".
                responseData.AddNode(claims);
            }
            accessToken = newToken;
            // A reply without refresh_token keeps the current refresh token.
            refreshToken = responseData.GetString("refresh_token", refreshToken);
            long expiresIn = responseData.GetLong("expires_in", 0);
            // Example: expires_in 3600 gives now plus one hour, and 0 or a missing value gives
            // MaxValue, which never counts as expired.
            accessTokenExpiration = expiresIn > 0 ? DateTimeOffset.Now.AddSeconds(expiresIn) : DateTimeOffset.MaxValue;
            return null;
        }

        /// Refresh the tokens, one refresh at a time. Code 3 if there is no refresh token.
        protected virtual Task<LogEvent> DoRefresh()
        {
            // A completed task is replaced, so each refresh runs once while concurrent callers
            // await the same result.
            if (refreshTask == null || refreshTask.IsCompleted)
            {
                refreshTask = RefreshTokens();
            }
            return refreshTask;
        }

        public async override Task<bool> LoadCredentials()
        {
            // Reloading while on would overwrite the live tokens.
            if (statusFlags.HasFlag(SessionState.SET_ON))
                throw new InvalidOperationException("Can't load credentials when in a session");

            try
            {
                UserId = await SecureStorage.GetAsync(Name + SEC_USERID);
                Username = await SecureStorage.GetAsync(Name + SEC_USERNAME);
                UserFullname = await SecureStorage.GetAsync(Name + SEC_FULLNAME);
                accessToken = await SecureStorage.GetAsync(Name + SEC_ACCESS_TOKEN);
                refreshToken = await SecureStorage.GetAsync(Name + SEC_REFRESH_TOKEN);
                idToken = await SecureStorage.GetAsync(Name + SEC_ID_TOKEN);
                string expires = await SecureStorage.GetAsync(Name + SEC_TOKEN_EXPIRE);

                // Stored credentials need a user id and at least one token; otherwise everything
                // is cleared and false is returned.
                if (UserId == null || (accessToken == null && refreshToken == null))
                {
                    // Not stored, we are done
                    SetOff();
                    return false;
                }
                // The expiration is stored as Unix seconds in invariant culture. A missing value
                // means no expiry, and an unparsable one throws into the catch, which calls
                // SetOff.
                accessTokenExpiration = expires == null ? DateTimeOffset.MaxValue :
                    DateTimeOffset.FromUnixTimeSeconds(long.Parse(expires, CultureInfo.InvariantCulture));
                // A stored id_token that is not a decodable JWT throws, and the catch then clears
                // the session.
                claims = idToken == null ? null : DecodeClaims(idToken);
                responseData = new BasicHandle(new DataGroupNode());
                if (claims != null)
                {
                    responseData.AddNode(claims);
                }

                statusFlags.SetFlag(SessionState.SET_ON);
                // REF_BASE_INF marks that a refresh is possible, and AccessError checks it before
                // refreshing.
                if (refreshToken != null)
                {
                    statusFlags.SetFlag(SessionState.REF_BASE_INF);
                }
                statusFlags.Commit();
                // A stored access token that has expired gives level 1 here, and the first refused
                // API call then triggers a refresh.
                AccessLevel = CheckAccessLevel();
                UpdateData();
                return true;
            }
            catch (Exception e)
            {
                log.Warn("Could not load stored credentials", e);
                SetOff();
                return false;
            }
        }

        /// <summary>
        /// async void, so the result reaches the caller only through ps and the status flags. On
        /// cancellation neither ps.Success nor ps.Error is called.
        /// </summary>
        public override async void DoLoginAsync(ProcessState ps, string password = null)
        {
            // A fresh source, so CancelAsync during the browser login aborts this attempt.
            cancelSource = new CancellationTokenSource();
            CancellationToken ct = cancelSource.Token;
            statusFlags.SetFlag(SessionState.WAIT_SET);
            statusFlags.Commit();
            LogEvent result;
            try
            {
                result = await Authorize(ct);
            }
            catch (OperationCanceledException)
            {
                log.Info("Login cancelled");
                statusFlags.RemoveFlag(SessionState.WAIT_SET);
                statusFlags.Commit();
                return;
            }
            catch (Exception e)
            {
                result = new LogEvent(null, "Login failed: $", e, e.Message, 4);
            }
            // A failed login clears only WAIT_SET, so a session already on before the attempt
            // keeps its tokens.
            if (IsDone(result))
            {
                log.Warn(result.Event, result.Content);
                statusFlags.RemoveFlag(SessionState.WAIT_SET);
                statusFlags.Commit();
                ps.Error();
                return;
            }
            // A non-error result with a non-zero code is logged as a login as a different user,
            // and the login still goes on.
            if (result != null && result.Code != 0)
            {
                log.Warn("Logged in as a different user");
            }
            await SessionOn();
            ps.Success();
        }

        public override void CancelAsync()
        {
            if (cancelSource != null)
            {
                cancelSource.Cancel();
                // Set to null, so a second CancelAsync does nothing.
                cancelSource = null;
            }
        }

        /// Ends the session here; the stored credentials stay (LoadCredentials, DoLogoutAsync)
        public override void ClearSession()
        {
            // Unlike DoLogoutAsync, this leaves the SecureStorage keys, so LoadCredentials can
            // restore the session later.
            CancelAsync();
            SetOff();
        }

        /// Ends the session at the provider (RevokeToken) and removes the stored credentials
        public override async Task<LogEvent> DoLogoutAsync()
        {
            statusFlags.SetFlag(SessionState.WAIT_SET);
            statusFlags.Commit();
            cancelSource = new CancellationTokenSource();
            CancellationToken ct = cancelSource.Token;
            LogEvent result = null;
            try
            {
                // Reads the id token from storage if it is not in memory, before RemoveCredentials
                // deletes the stored copy below.
                if (idToken == null)
                {
                    idToken = await SecureStorage.GetAsync(Name + SEC_ID_TOKEN);
                }
                // Credentials are removed before the revoke attempt, so they are gone even when
                // revoking fails or is cancelled.
                RemoveCredentials();
                if (RevokeUri == null)
                {
                    // Discovery runs only when no revoke endpoint is known yet.
                    result = await DiscoverService(ct);
                }
                if (!IsDone(result) && RevokeUri != null)
                {
                    result = await WithCancel(RevokeToken(ct), ct);
                }
            }
            catch (OperationCanceledException)
            {
                result = new LogEvent(null, "Logout cancelled", null, 1);
            }
            catch (Exception e)
            {
                result = new LogEvent(null, "Logout failed: $", e, e.Message, 4);
            }
            if (IsDone(result))
            {
                log.Warn(result.Event, result.Content);
            }
            // Runs on every outcome, so the session is always off after a logout attempt.
            SetOff();
            return result;
        }

        /// Refresh after the API refused the token; if that does not help, lower the level and raise OnAuthError
        public override async void AccessError(int attemptLevel, LogEvent le = null)
        {
            // A level of 0 or less is treated as ACCESS_LEVEL_SHORT.
            errorAccLev = attemptLevel > 0 ? attemptLevel : ACCESS_LEVEL_SHORT;
            // A token that a refresh for an access error gave and that is refused again is not refreshed again
            if (accessToken != errorRefreshedToken && statusFlags.HasFlag(SessionState.REF_BASE_INF))
            {
                // The refresh is tried only if the refused token did not itself come from an
                // earlier refresh of this kind and a refresh token exists.
                log.Info("Access error, refresh token");
                LogEvent result = await DoRefresh();
                // Only RefreshTokens' success result, LogEvent("OK"), passes this check; the
                // code-3 and code-1 results and errors fall through to lowering the level.
                if (result != null && !result.IsError && result.Code == 0)
                {
                    errorRefreshedToken = accessToken;
                    return;
                }
            }
            // Example: at AccessLevel 2 with errorAccLev 2 the level becomes 1 before the
            // OnAuthError listeners are called.
            AccessLevel = CheckAccessLevel(errorAccLev);
            UpdateData();
            OnAuthError?.Invoke(le, attemptLevel, AccessLevel);
        }

        private async Task<LogEvent> Authorize(CancellationToken ct)
        {
            LogEvent le = await DiscoverService(ct);
            if (IsDone(le))
            {
                return le;
            }
            // The browser is an app service found by the name "Browser".
            IBrowserService browser = (IBrowserService)DralavanApp.GetDralavanApp().GetAppService("Browser");
            if (browser == null)
            {
                return new LogEvent(null, "No browser service", null, 4) { IsError = true };
            }
            // PKCE and state
            codeVerifier = CryptoRandom.CreateUniqueId(32);
            // State is compared with the reply's state below to match the reply to this request.
            string state = CryptoRandom.CreateUniqueId(16);
            string codeChallenge;
            using (SHA256 sha = SHA256.Create())
            {
                // The S256 challenge is the base64url of SHA-256 over the verifier's ASCII bytes,
                // and CreateTokenRequest is expected to send the verifier with the code.
                codeChallenge = Base64Url.Encode(sha.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));
            }
            string requestUrl = new RequestUrl(AuthorizeUri).CreateAuthorizeUrl(ClientId, OidcConstants.ResponseTypes.Code,
                Scope, RedirectUri, state, codeChallenge: codeChallenge,
                codeChallengeMethod: OidcConstants.CodeChallengeMethods.Sha256);
            log.Debug("Launch browser with OAuth authorize request: $", requestUrl);
            // Cancellation stops the wait but not the browser task itself.
            BrowserResult result = await WithCancel(browser.LaunchBrowserAsync(requestUrl, RedirectUri), ct);
            if (result.IsError)
            {
                return new LogEvent(null, "Browser login failed: $", result.Error, 4) { IsError = true };
            }
            if (result.ResultType == BrowserResultType.UserCancel)
            {
                // A user cancel becomes the cancellation path of DoLoginAsync, which clears
                // WAIT_SET without calling ps.Error.
                throw new OperationCanceledException();
            }
            if (result.ResultType != BrowserResultType.Success)
            {
                return new LogEvent(null, "Browser login ended with $", result.ResultType.ToString(), 4) { IsError = true };
            }
            log.Debug("Browser returned $", result.Response);
            AuthorizeResponse authResponse = new AuthorizeResponse(result.Response);
            if (authResponse.IsError)
            {
                return new LogEvent(null, "Authorization refused: $", authResponse.Error + " " + authResponse.ErrorDescription, 4)
                {
                    IsError = true
                };
            }
            if (authResponse.State != state || authResponse.Code == null)
            {
                return new LogEvent(null, "Authorization reply without code or with wrong state: $", result.Response, 4)
                {
                    IsError = true
                };
            }
            // The derived class builds the body, and RequestToken adds client_id if the body lacks
            // it.
            le = await RequestToken(CreateTokenRequest(authResponse), ct);
            if (IsDone(le))
            {
                return le;
            }
            LogEvent info = await GetUserInfo(ct);
            // A non-null user-info result replaces the token result, which is null on success.
            return info ?? le;
        }

        private async Task<LogEvent> RefreshTokens()
        {
            if (refreshToken == null)
            {
                // Returns before any flag changes, and its code 3 makes DoRefresh callers treat it
                // as a failed refresh that is not an error.
                return new LogEvent(null, "No refresh token", null, 3);
            }
            // Replaces the login's source, so CancelAsync now cancels this refresh.
            cancelSource = new CancellationTokenSource();
            CancellationToken ct = cancelSource.Token;
            statusFlags.SetFlag(SessionState.WAIT_SET);
            statusFlags.Commit();
            LogEvent result = null;
            try
            {
                if (TokenUri == null)
                {
                    result = await DiscoverService(ct);
                }
                if (!IsDone(result))
                {
                    // Example body: grant_type=refresh_token&refresh_token=abc, to which
                    // RequestToken appends &client_id=... .
                    result = await RequestToken(string.Format("grant_type=refresh_token&refresh_token={0}",
                        WebUtility.UrlEncode(refreshToken)), ct);
                }
            }
            catch (OperationCanceledException)
            {
                statusFlags.RemoveFlag(SessionState.WAIT_SET);
                statusFlags.Commit();
                return new LogEvent(null, "Refresh cancelled", null, 1);
            }
            catch (Exception e)
            {
                result = new LogEvent(null, "Token refresh failed: $", e, e.Message, 4);
            }
            if (IsDone(result))
            {
                log.Warn(result.Event, result.Content);
                // Only a protocol error, where the provider answered with an error, drops the
                // refresh token; network failures keep it for a later try.
                if (result.Category == ResponseErrorType.Protocol.ToString())
                {
                    // The provider refused the refresh token
                    refreshToken = null;
                    statusFlags.RemoveFlag(SessionState.REF_BASE_INF);
                }
                statusFlags.RemoveFlag(SessionState.WAIT_SET);
                statusFlags.Commit();
                // Lowers the level with the errorAccLev of the last AccessError; with 0 this is
                // the plain token check.
                AccessLevel = CheckAccessLevel(errorAccLev);
                UpdateData();
                return result;
            }
            // Stores the new tokens and passes the new access token to the OnTokenUpdate
            // listeners.
            await SessionOn();
            return new LogEvent("OK");
        }

        /// POST the form body to the token endpoint (with client_id, as a public client) and process the reply
        private async Task<LogEvent> RequestToken(string body, CancellationToken ct)
        {
            // The check is a substring test on "client_id=", so a body that already carries it is
            // left unchanged.
            if (ClientId != null && !body.Contains(OidcConstants.TokenRequest.ClientId + "="))
            {
                body += "&" + OidcConstants.TokenRequest.ClientId + "=" + WebUtility.UrlEncode(ClientId);
            }
            log.Debug("Token request to $", TokenUri);
            HttpContent content = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");
            HttpResponseMessage httpResponse = await client.PostAsync(TokenUri, content, ct);
            // IdentityModel marks HTTP failures and error replies as IsError, and ErrorType
            // becomes the Category that RefreshTokens tests.
            TokenResponse response = await ProtocolResponse.FromHttpResponseAsync<TokenResponse>(httpResponse);
            if (response.IsError)
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    IsError = true,
                    Category = response.ErrorType.ToString(),
                    Event = "Token request failed: $",
                    Content = response.Error + " " + response.ErrorDescription,
                    Code = 4
                };
            }
            // The raw reply is parsed again into the app's data tree so that ProcessTokenReply can
            // read it through responseData.
            ParseResult result = dralavanSer.DeSerialize(new StringReader(response.Raw));
            if (result.Errors.Count > 0)
            {
                return new LogEvent
                {
                    Timestamp = DateTime.UtcNow.Ticks,
                    IsError = true,
                    Event = "Errors parsing token reply JSON",
                    Content = result.Errors[0].Event,
                    Code = 4
                };
            }
            // Replaces the last reply; the claims are added back in ProcessTokenReply.
            responseData = new BasicHandle(result.Data);
            return ProcessTokenReply();
        }

        private DataGroupNode DecodeClaims(string jwt)
        {
            // Only the second dot-separated part, the payload, is decoded.
            string[] parts = jwt.Split('.');
            if (parts.Length < 2)
            {
                throw new FormatException("not a JWT");
            }
            string json = Encoding.UTF8.GetString(Base64Url.Decode(parts[1]));
            ParseResult result = dralavanSer.DeSerialize(new StringReader(json));
            if (result.Errors.Count > 0)
            {
                throw new FormatException(result.Errors[0].Event);
            }
            // The named group that ProcessTokenReply and LoadCredentials add to responseData.
            DataGroupNode node = new DataGroupNode("claims");
            foreach (IDataNode child in new List<IDataNode>(result.Data))
            {
                node.Add(child);
            }
            return node;
        }

        /// Logged in or refreshed: status, level, stored credentials, new token to the listeners
        private async Task SessionOn()
        {
            statusFlags.RemoveFlag(SessionState.WAIT_SET);
            // All flag changes go out in one Commit.
            statusFlags.SetFlag(SessionState.SET_ON);
            statusFlags.SetFlag(SessionState.SET_CANCEL);
            if (refreshToken != null)
            {
                statusFlags.SetFlag(SessionState.REF_BASE_INF);
            }
            else
            {
                statusFlags.RemoveFlag(SessionState.REF_BASE_INF);
            }
            statusFlags.Commit();
            // The level is recomputed from the new token, which restores the level an access error
            // lowered.
            AccessLevel = CheckAccessLevel();
            UpdateData();
            // Credentials are stored before listeners hear of the new token.
            await StoreCredentials();
            OnTokenUpdate?.Invoke(accessToken);
        }

        private void SetOff()
        {
            UserId = null;
            Username = null;
            UserFullname = null;
            accessToken = null;
            refreshToken = null;
            idToken = null;
            codeVerifier = null;
            claims = null;
            responseData = null;
            accessTokenExpiration = DateTimeOffset.MinValue;
            AccessLevel = 0;
            // The session data is emptied and the level set to 0 in one transaction.
            data.StartTransaction(null, null);
            data.ClearAll();
            data.SetValue(PROP_LEVEL, 0);
            data.CommitTransaction();

            // Clears every status flag, including SET_ON and REF_BASE_INF.
            statusFlags.Value = 0;
            statusFlags.Commit();
        }

        /// Level, expiration, and issue time and lifetime (s) of the access token to the session data
        private void UpdateData()
        {
            // false without a token or when no expiry is known, which shows "-" and a lifetime of
            // 0.
            bool expires = accessToken != null && accessTokenExpiration != DateTimeOffset.MaxValue;
            DateTimeOffset now = DateTimeOffset.Now;
            data.StartTransaction(null, null);
            data.SetValue(PROP_LEVEL, AccessLevel);
            data.SetValue(PROP_EXPIRATION, expires ? accessTokenExpiration.ToLocalTime().ToString("g") : "-");
            data.SetValue("iat", now.ToUnixTimeSeconds());
            // Example: an expiry 90 s ahead gives 90, and one already past is clamped to 0.
            data.SetValue("expires_in", expires ? Math.Max(0, (long)(accessTokenExpiration - now).TotalSeconds) : 0);
            data.CommitTransaction();
        }

        private async Task StoreCredentials()
        {
            try
            {
                await Store(SEC_USERID, UserId);
                await Store(SEC_USERNAME, Username);
                await Store(SEC_FULLNAME, UserFullname);
                await Store(SEC_ACCESS_TOKEN, accessToken);
                await Store(SEC_REFRESH_TOKEN, refreshToken);
                await Store(SEC_ID_TOKEN, idToken);
                // No expiry, MaxValue, is stored as no key, which LoadCredentials reads back as
                // MaxValue.
                await Store(SEC_TOKEN_EXPIRE, accessTokenExpiration == DateTimeOffset.MaxValue ? null :
                    accessTokenExpiration.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                log.Error("Could not store credentials", e);
            }
        }

        private async Task Store(string key, string value)
        {
            // A null value removes the key, so a stale value, for example an old refresh token,
            // does not stay stored.
            if (value == null)
            {
                SecureStorage.Remove(Name + key);
            }
            else
            {
                await SecureStorage.SetAsync(Name + key, value);
            }
        }

        private void RemoveCredentials()
        {
            // The same keys that StoreCredentials writes and LoadCredentials reads.
            foreach (string key in new string[] { SEC_USERID, SEC_USERNAME, SEC_FULLNAME, SEC_ACCESS_TOKEN,
                SEC_REFRESH_TOKEN, SEC_ID_TOKEN, SEC_TOKEN_EXPIRE })
            {
                SecureStorage.Remove(Name + key);
            }
        }

        /// Await task, or throw OperationCanceledException when ct is cancelled first
        private static async Task<T> WithCancel<T>(Task<T> task, CancellationToken ct)
        {
            // Task.Delay with Timeout.Infinite ends only through ct, so WhenAny returns when the
            // task finishes or ct is cancelled, and the final await passes on the task's own
            // exception.
            await Task.WhenAny(task, Task.Delay(Timeout.Infinite, ct));
            ct.ThrowIfCancellationRequested();
            return await task;
        }
    }
}
