/*
 * Abstract base for session authentication. It holds user credentials, an access level, a token
 * and status flags kept inside the session's state data. Subclasses supply loading, login,
 * refresh, logout, cancel and clear. PROP_ constants name values written into the state data.
 * MockAuth uses the SEC_ constants as SecureStorage keys.
 */
using System;
using System.Threading.Tasks;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Log;
using VelriRen.Util;

namespace VelriRen.Session
{
    public abstract class SessionAuth
    {
        public delegate void TokenUpdateDelegate(String newToken);
        public delegate void AuthErrorDelegate(LogEvent le, int transLevel, int authLevel);


        public const string PROP_LEVEL = "level";
        public const string PROP_EXPIRATION = "expiration";
        public const string SEC_USERID = "_userid";
        public const string SEC_USERNAME = "_uname";
        public const string SEC_FULLNAME = "_fname";
        public const string SEC_ACCESS_TOKEN = "_atok";
        public const string SEC_TOKEN_EXPIRE = "_atokexp";
        public const string SEC_REFRESH_TOKEN = "_rtok";

        /*
         * Credentials
         */
        public String Username { get; set; }
        public String UserId { get; set; }
        public String UserFullname { get; set; }


        /*
         * Access token
         */
        public abstract String AccessToken { get; set; }

        public abstract DateTimeOffset Expiration { get; }

        public int AccessLevel { get; protected set; }


        protected readonly Logger log;
        protected IDataHandle data;
        protected StatusHandle statusFlags;

        /* Access callbacks
         */
        public TokenUpdateDelegate OnTokenUpdate;
        public AuthErrorDelegate OnAuthError;


        /* True if set up for demo use (no actual access features)
         */
        public bool IsDemo { get; protected set;}

        /* Constructor
         * 
         */
        public SessionAuth(IDataHandle stateReg, Logger log)
        {
            data = stateReg;
            this.log = log;
            // The status flags live in the "status" and "statusCat" entries of the state data and
            // start at 0.
            statusFlags = new StatusHandle(data, "status", "statusCat");
            statusFlags.Value = 0;
        }


        /* Status
         */
        public int StatusCat
        {
            get
            {
                return ServiceStatus.StatusCatFromFlags((byte)statusFlags.Value);
            }
        }

        /// <summary>
        /// Does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void AccessError(int attemptLevel, LogEvent le = null)
        {
        }


        /* Credentials
         */
        public abstract Task<bool> LoadCredentials();

        /// <summary>
        /// Returns void, so completion is reported only through the ProcessState passed in.
        /// </summary>
        public abstract void DoLoginAsync(ProcessState ps, String password = null);

        public abstract Task<LogEvent> DoRefreshAsync();

        public abstract void CancelAsync();

        public abstract void ClearSession();

        public abstract Task<LogEvent> DoLogoutAsync();

        /// <summary>
        /// Returns the same handle given to the constructor, not a copy.
        /// </summary>
        public virtual IDataHandle GetSessionProperties() { return data; }

        public virtual String GetCredentialString() { return ""; }
    }
}
