// Stand-in for the OpenID Connect sign-in service (Keycloak-style paths under /auth): discovery, keys, authorize, token, userinfo, logout.
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dralavan.Servers
{
    /// <summary>A person who can sign in; the user is chosen by the authorize request's login_hint.</summary>
    public sealed class OidcUser
    {
        public string Sub { get; set; }
        public string Username { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }

        public OidcUser(string username, string name, string sub = null)
        {
            Username = username;
            Name = name;
            Sub = sub ?? "u-" + username;
            Email = username + "@care.example";
        }
    }

    public sealed partial class LocalServers
    {
        public const string AUTH_PATH = "/auth";
        public const string OIDC_PATH = "/protocol/openid-connect";
        public const string KEY_ID = "local-rs256";

        private sealed class AuthCode
        {
            public OidcUser User;
            public string ClientId, RedirectUri, Scope, Challenge, Nonce;
            public DateTimeOffset Expires;
        }

        private sealed class AuthSession
        {
            public OidcUser User;
            public string Sid, ClientId, Scope, RefreshToken;
            public long AuthTime;
            public DateTimeOffset RefreshExpires;
            public bool Revoked;
        }

        /// <summary>
        /// A new key is made for each instance, so tokens signed before a restart no longer verify
        /// against the published keys; a real provider keeps its signing keys between restarts.
        /// </summary>
        private readonly RSA signingKey = RSA.Create(2048);
        private readonly object authLock = new object();
        private readonly Dictionary<string, AuthCode> codes = new Dictionary<string, AuthCode>();
        private readonly Dictionary<string, AuthSession> refreshTokens = new Dictionary<string, AuthSession>();
        private readonly Dictionary<string, (AuthSession Session, DateTimeOffset Expires)> accessTokens =
            new Dictionary<string, (AuthSession, DateTimeOffset)>();
        private readonly Dictionary<string, AuthSession> idTokens = new Dictionary<string, AuthSession>();
        private int tokensIssued, refreshCount, logoutCount;

        /// <summary>The authority (issuer) of the sign-in service</summary>
        public string AuthUrl => BaseUrl + AUTH_PATH;

        /// <summary>The one client the service knows</summary>
        public string ClientId { get; set; } = "YOUR_CLIENT_ID";

        public List<OidcUser> Users { get; } = new List<OidcUser>
        {
            new OidcUser("nurse", "Nina Nurse"),
            new OidcUser("doctor", "Dan Doctor")
        };

        /// <summary>The user signed in when the authorize request has no login_hint</summary>
        public string DefaultUsername { get; set; } = "nurse";

        /// <summary>expires_in of the access tokens issued from now on (use at least 1: 0 means "never" to the app)</summary>
        public int TokenLifetimeSeconds { get; set; } = 300;

        /// <summary>refresh_expires_in: a refresh token is refused when unused for this long</summary>
        public int RefreshLifetimeSeconds { get; set; } = 1800;

        /// <summary>Access tokens issued by the token endpoint (code and refresh grants)</summary>
        public int TokensIssued => Volatile.Read(ref tokensIssued);

        /// <summary>Successful refresh_token grants</summary>
        public int RefreshCount => Volatile.Read(ref refreshCount);

        /// <summary>Requests to the end-session endpoint</summary>
        public int LogoutCount => Volatile.Read(ref logoutCount);

        /// <summary>The user of a valid (known, unexpired, not revoked) access token, or null</summary>
        public OidcUser CheckAccessToken(string accessToken)
        {
            lock (authLock)
            {
                if (accessToken != null && accessTokens.TryGetValue(accessToken, out var t) && !t.Session.Revoked
                    && t.Expires > DateTimeOffset.UtcNow)
                    return t.Session.User;
                return null;
            }
        }

        /// <summary>
        /// Test and host helper: a new session of the user (default <see cref="DefaultUsername"/>) without the sign-in
        /// flow; its access token, valid for <see cref="TokenLifetimeSeconds"/>. Not counted in <see cref="TokensIssued"/>.
        /// </summary>
        public string IssueAccessToken(string username = null)
        {
            AuthSession s = new AuthSession
            {
                User = FindUser(username ?? DefaultUsername) ?? throw new ArgumentException("Unknown user " + username),
                Sid = NewId(),
                ClientId = ClientId,
                Scope = "openid profile rpm-api",
                RefreshToken = NewId(),
                AuthTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                RefreshExpires = DateTimeOffset.UtcNow.AddSeconds(RefreshLifetimeSeconds)
            };
            lock (authLock)
            {
                refreshTokens[s.RefreshToken] = s;
            }
            return (string)IssueTokens(s, null)["access_token"];
        }

        /// <summary>Ends the sessions of the user (all with null) at the service, as an administrator would</summary>
        public void RevokeSessions(string username = null)
        {
            lock (authLock)
            {
                foreach (AuthSession s in refreshTokens.Values)
                {
                    if (username == null || s.User.Username == username)
                        s.Revoked = true;
                }
            }
        }

        private void MapAuth()
        {
            Map(AUTH_PATH, HandleAuth);
        }

        private Task HandleAuth(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.Substring(AUTH_PATH.Length);
            // These paths have no realm segment, unlike the realm-scoped paths of the service
            // being imitated.
            switch (path)
            {
                case "/.well-known/openid-configuration":
                    return ServeDiscovery(ctx);
                case OIDC_PATH + "/certs":
                    return ServeKeys(ctx);
                case OIDC_PATH + "/auth":
                    return Authorize(ctx);
                case OIDC_PATH + "/token":
                    return Token(ctx);
                case OIDC_PATH + "/userinfo":
                    return UserInfo(ctx);
                case OIDC_PATH + "/logout":
                    return EndSession(ctx);
                default:
                    return Write(ctx, 404, "text/plain", "Not found: " + ctx.Request.Url.AbsolutePath);
            }
        }

        private Task ServeDiscovery(HttpListenerContext ctx)
        {
            string oidc = AuthUrl + OIDC_PATH;
            return WriteJson(ctx, 200, new Dictionary<string, object>
            {
                ["issuer"] = AuthUrl,
                ["authorization_endpoint"] = oidc + "/auth",
                ["token_endpoint"] = oidc + "/token",
                ["userinfo_endpoint"] = oidc + "/userinfo",
                ["end_session_endpoint"] = oidc + "/logout",
                ["jwks_uri"] = oidc + "/certs",
                ["response_types_supported"] = new[] { "code" },
                ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
                ["token_endpoint_auth_methods_supported"] = new[] { "none" },
                ["scopes_supported"] = new[] { "openid", "profile", "email", "rpm-api" },
                ["claims_supported"] = new[] { "iss", "sub", "aud", "azp", "exp", "iat", "auth_time", "nonce", "sid",
                    "preferred_username", "name", "email" }
            });
        }

        private Task ServeKeys(HttpListenerContext ctx)
        {
            RSAParameters p = signingKey.ExportParameters(false);
            object key = new Dictionary<string, object>
            {
                ["kty"] = "RSA",
                ["use"] = "sig",
                ["alg"] = "RS256",
                ["kid"] = KEY_ID,
                ["n"] = Base64Url.EncodeToString(p.Modulus),
                ["e"] = Base64Url.EncodeToString(p.Exponent)
            };
            return WriteJson(ctx, 200, new Dictionary<string, object> { ["keys"] = new[] { key } });
        }

        /// Answers with a redirect to redirect_uri carrying a code for the login_hint user (or an error) and the state
        private Task Authorize(HttpListenerContext ctx)
        {
            NameValueCollection q = ReadParams(ctx);
            string redirectUri = q["redirect_uri"];
            // Any redirect_uri is accepted, whereas OAuth 2.0 has the server check it against the
            // redirect URIs registered for the client.
            if (q["client_id"] != ClientId)
                return Write(ctx, 400, "text/plain", "Unknown client_id " + q["client_id"]);
            if (string.IsNullOrEmpty(redirectUri))
                return Write(ctx, 400, "text/plain", "Missing redirect_uri");

            string error = null;
            OidcUser user = null;
            if (q["response_type"] != "code")
                error = "unsupported_response_type";
            else if (string.IsNullOrEmpty(q["code_challenge"]) || q["code_challenge_method"] != "S256")
                error = "invalid_request";
            else if ((user = FindUser(q["login_hint"] ?? DefaultUsername)) == null)
                error = "access_denied";

            StringBuilder location = new StringBuilder(redirectUri).Append(redirectUri.Contains('?') ? '&' : '?');
            if (error != null)
            {
                location.Append("error=").Append(error);
            }
            else
            {
                string code = NewId();
                lock (authLock)
                {
                    codes[code] = new AuthCode
                    {
                        User = user,
                        ClientId = ClientId,
                        RedirectUri = redirectUri,
                        Scope = q["scope"] ?? "",
                        Challenge = q["code_challenge"],
                        Nonce = q["nonce"],
                        Expires = DateTimeOffset.UtcNow.AddMinutes(2)
                    };
                }
                location.Append("code=").Append(Uri.EscapeDataString(code));
            }
            if (q["state"] != null)
                location.Append("&state=").Append(Uri.EscapeDataString(q["state"]));
            Redirect(ctx, location.ToString());
            return Task.CompletedTask;
        }

        private Task Token(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "POST")
                return Write(ctx, 405, "text/plain", "POST only");
            NameValueCollection f = ReadParams(ctx);
            // A missing client_id is let through, whereas OAuth 2.0 requires a public client to
            // send client_id in the authorization code grant.
            if (f["client_id"] != null && f["client_id"] != ClientId)
                return TokenError(ctx, 401, "invalid_client", "Unknown client");

            AuthSession session = null;
            string nonce = null, error = null, description = null;
            lock (authLock)
            {
                if (f["grant_type"] == "authorization_code")
                {
                    if (!codes.Remove(f["code"] ?? "", out AuthCode c) || c.Expires < DateTimeOffset.UtcNow)
                        description = "Code not valid";
                    else if (f["redirect_uri"] != c.RedirectUri)
                        description = "Incorrect redirect_uri";
                    else if (!VerifierMatches(f["code_verifier"], c.Challenge))
                        description = "PKCE verification failed";
                    else
                    {
                        session = new AuthSession
                        {
                            User = c.User,
                            Sid = NewId(),
                            ClientId = c.ClientId,
                            Scope = c.Scope,
                            RefreshToken = NewId(),
                            AuthTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                        };
                        refreshTokens[session.RefreshToken] = session;
                        nonce = c.Nonce;
                    }
                }
                else if (f["grant_type"] == "refresh_token")
                {
                    if (!refreshTokens.TryGetValue(f["refresh_token"] ?? "", out session) || session.Revoked
                        || session.RefreshExpires < DateTimeOffset.UtcNow)
                    {
                        session = null;
                        description = "Token is not active";
                    }
                }
                else
                {
                    error = "unsupported_grant_type";
                    description = "Unsupported grant_type " + f["grant_type"];
                }
                if (session != null)
                    session.RefreshExpires = DateTimeOffset.UtcNow.AddSeconds(RefreshLifetimeSeconds);
            }
            if (session == null)
                return TokenError(ctx, 400, error ?? "invalid_grant", description);
            Interlocked.Increment(ref tokensIssued);
            if (f["grant_type"] == "refresh_token")
                Interlocked.Increment(ref refreshCount);
            ctx.Response.Headers["Cache-Control"] = "no-store";
            return WriteJson(ctx, 200, IssueTokens(session, nonce));
        }

        private Task TokenError(HttpListenerContext ctx, int status, string error, string description)
        {
            return WriteJson(ctx, status, new Dictionary<string, string> { ["error"] = error, ["error_description"] = description });
        }

        private static bool VerifierMatches(string verifier, string challenge)
        {
            // Only the 43 to 128 length range of RFC 7636 is checked here, not the character set
            // the verifier is limited to.
            if (verifier == null || verifier.Length < 43 || verifier.Length > 128)
                return false;
            return Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) == challenge;
        }

        /// The token reply: a new access token (JWT) for the session, its refresh token and a new id_token
        private Dictionary<string, object> IssueTokens(AuthSession s, string nonce)
        {
            DateTimeOffset now = DateTimeOffset.UtcNow;
            long iat = now.ToUnixTimeSeconds();
            int lifetime = TokenLifetimeSeconds;
            string accessToken = SignJwt(new Dictionary<string, object>
            {
                ["iss"] = AuthUrl,
                ["sub"] = s.User.Sub,
                ["azp"] = s.ClientId,
                ["typ"] = "Bearer",
                ["exp"] = iat + lifetime,
                ["iat"] = iat,
                ["jti"] = NewId(),
                ["sid"] = s.Sid,
                ["scope"] = s.Scope,
                ["preferred_username"] = s.User.Username,
                ["name"] = s.User.Name
            });
            Dictionary<string, object> reply = new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = lifetime,
                ["refresh_token"] = s.RefreshToken,
                ["refresh_expires_in"] = RefreshLifetimeSeconds,
                ["scope"] = s.Scope
            };
            if (s.Scope.Split(' ').Contains("openid"))
            {
                Dictionary<string, object> claims = new Dictionary<string, object>
                {
                    ["iss"] = AuthUrl,
                    ["sub"] = s.User.Sub,
                    ["aud"] = s.ClientId,
                    ["azp"] = s.ClientId,
                    ["exp"] = iat + lifetime,
                    ["iat"] = iat,
                    ["auth_time"] = s.AuthTime,
                    ["sid"] = s.Sid,
                    ["preferred_username"] = s.User.Username,
                    ["name"] = s.User.Name
                };
                if (s.User.Email != null)
                    claims["email"] = s.User.Email;
                if (nonce != null)
                    claims["nonce"] = nonce;
                string idToken = SignJwt(claims);
                reply["id_token"] = idToken;
                lock (authLock)
                {
                    idTokens[idToken] = s;
                }
            }
            lock (authLock)
            {
                accessTokens[accessToken] = (s, now.AddSeconds(lifetime));
            }
            return reply;
        }

        private Task UserInfo(HttpListenerContext ctx)
        {
            string header = ctx.Request.Headers["Authorization"] ?? "";
            OidcUser user = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ?
                CheckAccessToken(header.Substring(7).Trim()) : null;
            if (user == null)
            {
                ctx.Response.Headers["WWW-Authenticate"] = "Bearer error=\"invalid_token\"";
                return WriteJson(ctx, 401, new Dictionary<string, string> { ["error"] = "invalid_token" });
            }
            Dictionary<string, object> info = new Dictionary<string, object>
            {
                ["sub"] = user.Sub,
                ["preferred_username"] = user.Username,
                ["name"] = user.Name
            };
            if (user.Email != null)
                info["email"] = user.Email;
            return WriteJson(ctx, 200, info);
        }

        /// Ends the session of id_token_hint (its refresh and access tokens stop working) and redirects back
        private Task EndSession(HttpListenerContext ctx)
        {
            NameValueCollection q = ReadParams(ctx);
            Interlocked.Increment(ref logoutCount);
            lock (authLock)
            {
                if (q["id_token_hint"] != null && idTokens.TryGetValue(q["id_token_hint"], out AuthSession s))
                    s.Revoked = true;
            }
            // The post_logout_redirect_uri is followed as given, whereas OpenID Connect
            // RP-Initiated Logout requires it to match a URI registered for the client.
            string back = q["post_logout_redirect_uri"];
            if (string.IsNullOrEmpty(back))
                return Write(ctx, 200, "text/plain", "You are signed out.");
            if (q["state"] != null)
                back += (back.Contains('?') ? "&" : "?") + "state=" + Uri.EscapeDataString(q["state"]);
            Redirect(ctx, back);
            return Task.CompletedTask;
        }

        private OidcUser FindUser(string username)
        {
            lock (Users)
            {
                return Users.FirstOrDefault(u => u.Username == username);
            }
        }

        private string SignJwt(Dictionary<string, object> claims)
        {
            Dictionary<string, string> header = new Dictionary<string, string> { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = KEY_ID };
            string signed = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(header, JsonOptions)) + "." +
                Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(claims, JsonOptions));
            byte[] signature = signingKey.SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return signed + "." + Base64Url.EncodeToString(signature);
        }

        private static string NewId()
        {
            return Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(24));
        }
    }
}
