/*
 * Demo SessionAuth that never contacts a server. Login and refresh wait 400 ms, then fill in fixed
 * "demo" credentials and set the session flags. Logout waits the same time, then clears all state
 * and removes the stored ids from SecureStorage. A single CancellationTokenSource field is shared
 * by login, refresh and logout, so CancelAsync or ClearSession aborts whichever delay is pending.
 * After a cancel, the caught exception clears WAIT_SET again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelriRen.Data;
using VelriRen.Log;
using VelriRen.Util;

using Xamarin.Essentials;
using VelriRen.App;
using VelriRen.Data.Model;

namespace VelriRen.Session
{
    public class MockAuth : SessionAuth
    {
        /// <summary>
        /// Non-null only while a delayed operation is pending. Each operation resets it to null on
        /// completion or failure.
        /// </summary>
        private CancellationTokenSource cancelSource;

        /*
         * Constructor
         */
        public MockAuth(IDataHandle stateReg, Logger log, int level=1) : base(stateReg, log)
        {
            IsDemo = true;
            AccessLevel = level;
        }



        /*
         * Access Token
         */
        public override string AccessToken { get; set; }


        /// <summary>
        /// Computed from the current time on every read, so the expiry always lies one hour ahead
        /// and never lapses.
        /// </summary>
        public override DateTimeOffset Expiration {
            get {
                return DateTimeOffset.Now + TimeSpan.FromHours(1);
            }
        }



        /*
         * LoadCredentials, return true if loaded
         */
        public async override Task<bool> LoadCredentials()
        {
            // Loading is refused once SET_ON is set; the session must be cleared first.
            if(statusFlags.HasFlag(SessionState.SET_ON))
                throw new InvalidOperationException("Can't load credentials when in a session");

            try
            {
                UserId = await SecureStorage.GetAsync(SEC_USERID);
                Username = await SecureStorage.GetAsync(SEC_USERNAME);
                UserFullname = await SecureStorage.GetAsync(SEC_FULLNAME);

                // Only UserId decides whether stored credentials exist. Username and fullname may
                // still be null when it is set.
                if (UserId == null)
                {
                    // Not stored, we are done
                    SetOff();
                    return false;
                }

                // The access level is published to session state before SET_ON is committed, so
                // flag observers see the level already in place.
                data.StartTransaction(null, null);
                data.SetValue(PROP_LEVEL, AccessLevel);
                data.CommitTransaction();

                statusFlags.SetFlag(SessionState.SET_ON);
                statusFlags.Commit();

                return true;
            }
            catch(Exception)
            {
                SetOff();
                return false;
            }
        }


        /*
         * SET_ON Operations
         */
        private async Task SetOn(CancellationToken ct)
        {
            statusFlags.SetFlag(SessionState.WAIT_SET);
            statusFlags.Commit();
            // The delay is cancelled through the shared cancelSource. A cancel throws out of this
            // method with WAIT_SET still set, and the caller removes it.
            await Task.Delay(400, cancelSource.Token);

            UserId = "demo";
            Username = "demo";
            UserFullname = "Demo";
            AccessToken = "demo";

            statusFlags.RemoveFlag(SessionState.WAIT_SET);
            // WAIT_SET is removed and the session flags are set in one commit, so observers see
            // one change.
            statusFlags.SetFlag(SessionState.SET_ON);
            statusFlags.SetFlag(SessionState.REF_BASE_INF);
            statusFlags.SetFlag(SessionState.SET_CANCEL);
            statusFlags.Commit();

            data.StartTransaction(null, null);
            data.SetValue(PROP_LEVEL, AccessLevel );
            // "-" stands in for the expiration in session state instead of a timestamp.
            data.SetValue(PROP_EXPIRATION, "-");
            data.CommitTransaction();
        }

        /*
         * SET_OFF
         */
        private void SetOff()
        {
            UserId = null;
            Username = null;
            UserFullname = null;
            data.StartTransaction(null, null);
            data.ClearAll();
            data.SetValue(PROP_LEVEL, 0);
            data.CommitTransaction();

            statusFlags.Value = 0;
        }


        /*
         * DoLoginAsync
         */
        public override async void DoLoginAsync(ProcessState ps, string password = null)
        {
            cancelSource = new CancellationTokenSource();
            try
            {
                await SetOn(cancelSource.Token);
                cancelSource = null;
                ps.Success();
            }
            catch(Exception)
            {
                cancelSource = null;
                statusFlags.RemoveFlag(SessionState.WAIT_SET);
                statusFlags.Commit();
            }
        }


        /// <summary>
        /// Returns a LogEvent "OK" on success, and null when the delay was cancelled or failed.
        /// </summary>
        public override async Task<LogEvent> DoRefreshAsync()
        {
            cancelSource = new CancellationTokenSource();
            try
            {
                await SetOn(cancelSource.Token);
                cancelSource = null;
                return new LogEvent("OK");
            }
            catch (Exception)
            {
                cancelSource = null;
                statusFlags.RemoveFlag(SessionState.WAIT_SET);
                statusFlags.Commit();
                return null;
            }
        }


        /// <summary>
        /// Cancelling makes the awaiting operation throw, and its catch block removes WAIT_SET.
        /// </summary>
        public override void CancelAsync()
        {
            if (cancelSource != null)
            {
                cancelSource.Cancel();
                cancelSource = null;
            }
        }


        /// <summary>
        /// Unlike CancelAsync, this also clears all session state at once, even if nothing was
        /// pending.
        /// </summary>
        public override void ClearSession()
        {
            if (cancelSource != null)
            {
                cancelSource.Cancel();
                cancelSource = null;
            }
            SetOff();
        }


        /// <summary>
        /// WAIT_SET is committed before the delay so observers see logout in progress. SetOff later
        /// resets all flags to 0, which clears it too. SecureStorage entries are removed only after
        /// the delay, so a cancelled logout keeps the stored user.
        /// </summary>
        public override async Task<LogEvent> DoLogoutAsync()
        {
            statusFlags.SetFlag(SessionState.WAIT_SET);
            statusFlags.Commit();
            cancelSource = new CancellationTokenSource();
            try
            {
                await Task.Delay(400, cancelSource.Token);
                cancelSource = null;
                SetOff();
                SecureStorage.Remove(SEC_USERID);
                SecureStorage.Remove(SEC_USERNAME);
                SecureStorage.Remove(SEC_FULLNAME);

                return new LogEvent("OK");
            }
            catch (Exception)
            {
                cancelSource = null;
                statusFlags.RemoveFlag(SessionState.WAIT_SET);
                statusFlags.Commit();
                return null;
            }
        }
    }
}
