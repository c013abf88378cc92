using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelriRen.App;
using System.Runtime.CompilerServices;
using VelriRen.Log;
using VelriRen.Util;
using System.Linq;
using System.Net.Http;

namespace VelriRen.Session
{
    /// <summary>
    /// This is a manager specialised for running data transactions
    /// and maintaining cached copies. It also provides access level
    /// for control of which transactions to run and also provides async
    /// interfaces to ease crafting transaction code.
    /// </summary>
    public class DataTransMan : IDataLayer
    {
        public string Name { get; private set; }
        /// <summary>
        /// The queue only runs while Status is 3. An authentication error sets it to 2, and Resume
        /// sets it back to 3.
        /// </summary>
        public int Status { get; protected set; } = 3;
        public IViewManager Gui { protected get; set; }
        /// <summary>
        /// These cap how many failed, and how many finished or cancelled, transactions stay in the
        /// list. CheckCached drops the oldest one past each cap, and OffCache 0 makes
        /// AddTransaction throw.
        /// </summary>
        public int FailedCache { get; set; } = 3;
        public int OffCache { get; set; } = 3;
        public string ErrorTitle { get; set; } = "Error";

        protected Logger log;
        protected SessionAuth session;
        protected IDataLayerListener listener;
        protected IList<Transaction> transactions;
        /// <summary>
        /// Transactions waiting to execute. The head stays in the queue while it runs and is
        /// dequeued only after its result is handled.
        /// </summary>
        protected Queue<Transaction> transQueue;

        public DataTransMan(string name, Logger log, SessionAuth sa = null)
        {
            this.Name = name;
            this.log = log;
            session = sa;

            // Token updates from the session reach SetAccessToken, which does nothing unless a
            // subclass overrides it.
            if (session != null)
            {
                session.OnTokenUpdate += SetAccessToken;
            }

            transactions = new List<Transaction>();
            transQueue = new Queue<Transaction>();
        }

        /// <summary>
        /// Update the current access token given by the access session service
        /// </summary>
        /// <param name="newToken"></param>
        public virtual void SetAccessToken(string newToken)
        {
        }

        public void SetListener(IDataLayerListener l)
        {
            listener = l;
        }

        /// <summary>
        /// Removes completed and old cached transactions to free up memory
        /// </summary>
        protected void CheckCached()
        {
            // Removes at most one failed and one finished transaction per call, each the oldest of
            // its kind, so callers run this after every addition or completion. Busy transactions
            // are never removed. Anything not busy and without TRANS_ERROR counts as finished,
            // cancelled ones included.
            int succ = 0;         // Count number of successful transactions
            int failOff = -1;     // Index of oldest off line
            long failOffTS = long.MaxValue;
            
            int fail = 0;  // Count number of failed transactions
            int failOn = -1;  // Index of oldest on line error
            long failOnTS = long.MaxValue;
            
            int current = 0; // Number of active transactions currently executing

            for (int i = 0; i < transactions.Count; i++)
            {
                if ((transactions[i].Status & ProcessState.BUSY) != 0) // Active transactions
                {
                    current++;
                }
                else if ((transactions[i].Status & Transaction.TRANS_ERROR) != 0) // On-line error
                {
                    fail++;

                    // A zero timestamp counts as older than any real one. The first such failure
                    // becomes the pick, and setting failOnTS to 0 keeps later zero or positive
                    // timestamps from replacing it.
                    if (transactions[i].Timestamp == 0)  // An old fail of unknown age, select to remove
                    {
                        if (failOnTS != 0) 
                        {
                            failOn = i; 
                            failOnTS = 0;
                        }
                    }
                    else if (transactions[i].Timestamp < failOnTS)
                    {
                        failOn = i;
                        failOnTS = transactions[i].Timestamp;
                    }               
                }
                else // Success state
                {
                    succ++;

                    // A zero-timestamp success is taken only while nothing has been picked.
                    // failOffTS stays at long.MaxValue, so a later entry with a real timestamp
                    // still replaces it.
                    if (transactions[i].Timestamp == 0)  // An old success of unknown age, select to remove
                    {
                        if (failOff == -1) 
                            failOff = i; 
                    }
                    else if (transactions[i].Timestamp < failOffTS)
                    {
                        failOff = i;
                        failOffTS = transactions[i].Timestamp;
                    }
                }
            }

            if (fail > FailedCache)
            {
                log.Debug("Removing failed cached transaction $ at index #", transactions[failOn].DataName, failOn); 
                transactions[failOn].manager = null;
                transactions.RemoveAt(failOn);
                // Removing the failure shifts every later entry down by one, so the finished pick
                // has to shift with it.
                if (failOff > failOn) failOff--;
            }

            if (succ > OffCache)
            {
                log.Debug("Removing cached transaction $ at index #", transactions[failOff].DataName, failOff);
                transactions[failOff].manager = null;
                transactions.RemoveAt(failOff);
            }
            
            if (log.IsDebug()) log.Debug("Transactions (Running/Done/Failed): " + current + "/" + succ + "/" + fail);
        }

        public void AddTransaction(Transaction trans)
        {
            // With no finished-transaction cache, transactions cannot be added without running
            // them.
            if (OffCache == 0) throw new InvalidOperationException("Can't add transaction, manager has no cache");

            // A duplicate is ignored with a warning rather than added twice.
            if (transactions.Contains(trans)) 
            {
                log.Warn("Tried to add transaction $ already added", trans.DataName, 0); 
                return;
            }

            log.Debug("Caching transaction $", trans.DataName);
            trans.manager = this;
            transactions.Add(trans);
            CheckCached();
        }

        public void RunTransaction(Transaction trans)
        {
            // Only a transaction with no manager is added to the list here.
            if (trans.manager == null) 
            {
                trans.manager = this;
                transactions.Add(trans);
            }

            // BUSY is set before queueing, so CheckCached never evicts a transaction that is still
            // waiting.
            trans.Status |= ProcessState.BUSY;
            transQueue.Enqueue(trans);

            // Queue empty and not paused then execute
            if (!transQueue.Peek().IsActive() && Status == 3)  // Don't work if head of queue is active!
            {
                // A new execution loop starts only when the head is not active and the queue is
                // running. Otherwise the loop already running, which drains the queue until it is
                // empty, reaches this entry later, or Resume does.
                ExecuteTransactions();
            }
            else
            {
                log.Debug("Queued $ for execution", trans.DataName);
                log.Debug("Queue size #, head $", transQueue.Peek().DataName, transQueue.Count);
                // Lets clients see the BUSY flag while the transaction waits in the queue.
                trans.StatusUpdated();  // Show it is active?
            }
        }

        protected virtual void PreTransaction(Transaction t)
        {        
        }

        protected virtual async void ExecuteTransactions()
        {
            // Runs queued transactions one at a time, until the queue is empty or Status leaves 3.
            // The head is peeked rather than dequeued, so it stays at the head while it executes.
            while (transQueue.Count > 0 && Status == 3)
            {
                Transaction t = transQueue.Peek();

                if (t.IsActive())  // This is the active item in the q shouldn't happen!
                {
                    this.log.Warn("Attempt to execute active Transaction");
                    return;
                }

                // Attempts counts executions since the last success and is reset to 0 on
                // RESULT_OK.
                t.Attempts++;
                this.log.Info("Executing transaction $, attempt #", t.LogString(), t.Attempts);
                t.Status |= ProcessState.WORKING;
                t.StatusUpdated();

                PreTransaction(t);

                // The token source is created before Execute so that CancelTransaction can cancel
                // the running call.
                t.tokenSource = new System.Threading.CancellationTokenSource();
                LogEvent log;

                try
                {                
                    log = await t.Execute(this.log);
                }
                catch (HttpRequestException e)
                {
                    this.log.Error("Transaction failed with HttpRequestException", e);
                    log = new LogEvent(null, null, e, "HTTP request failed", Transaction.RESULT_TEMP_ERROR);
                }
                catch (System.Threading.Tasks.TaskCanceledException) when (t.tokenSource == null || t.tokenSource.IsCancellationRequested)
                {
                    log = new LogEvent(null, null, "Cancelled", Transaction.RESULT_CANCELED);
                }
                catch (Exception e)
                {
                    // This will happen if the exception is thrown because Cancel on the token source was called
                    // Simulate cancel, because eventually exception arrives after Cancel has been called
                    if (t.tokenSource == null || t.tokenSource.IsCancellationRequested)
                    {
                        log = new LogEvent(null, null, "Cancelled", Transaction.RESULT_CANCELED);
                    }
                    else
                    {
                        String err = "Transaction terminated with Exception " + e.GetType().ToString();
                        this.log.Error(err, e);
                        log = new LogEvent(null, null, e, err, Transaction.RESULT_ERROR);
                    }
                }

                // Cleared so that a later CancelTransaction has nothing left to cancel.
                t.tokenSource = null;
                t.Status &= ~ProcessState.WORKING; 

                // Status 2 ends the loop after this pass. The transaction is not dequeued and
                // keeps BUSY, so it stays at the head until Resume reruns it, or drops it when
                // removeCurrent is set.
                if (log.Code == Transaction.RESULT_AUTH_ERROR) // Authentication issue, stop executing queue
                {
                    this.log.Warn("Transaction authentication error, execution on hold");

                    Status = 2;
                    t.Status |= Transaction.TRANS_ERROR;
                    t.StatusUpdated();

                    if (session != null)
                    {
                        session.AccessError(t.AccessLevel, log);
                    }
                }
                else
                {
                    bool remove = false;

                    if (log.Code == Transaction.RESULT_OK)  // Transaction returned sucessfully
                    {
                        this.log.Info("Transaction $ completed successfully", t.DataName, 0);
                        t.Status &= ~Transaction.TRANS_ERROR;
                        t.Attempts = 0;

                        // A positive RefreshRate keeps BUSY set and reschedules, so CheckCached
                        // never evicts a refreshing transaction.
                        if (t.RefreshRate > 0)
                        {
                            this.log.Debug("Scheduling transaction $ refresh in # ms", t.DataName, t.RefreshRate);
                            t.Schedule(t.RefreshRate);
                        }
                        else
                        {
                            t.Status &= ~ProcessState.BUSY;

                            // When there is no cache, or the transaction is not cacheable as
                            // finished, it is dropped from the list below instead of being kept
                            // for CheckCached.
                            if (OffCache == 0 || (t.Cacheable & Transaction.CACHE_FINISHED) == 0)  // Probably won't happen
                            {
                                remove = true;
                            }
                        }
                    }
                    else if (log.Code == Transaction.RESULT_CANCELED) // Cancelled
                    {
                        this.log.Info("Transaction $ cancelled", t.DataName, 0);
                        t.Status &= ~ProcessState.BUSY;

                        if (OffCache == 0 || (t.Cacheable & Transaction.CACHE_CANCELED) == 0)  // Probably won't happen
                        {
                            remove = true;
                        }
                    }
                    else // Failed error or exception 
                    {
                        this.log.Warn("Transaction $ failed", t.DataName, 0);
                        t.Status |= Transaction.TRANS_ERROR;

                        // Only RESULT_ERROR shows an alert. Temporary errors are retried or kept
                        // without one.
                        if (log.Code == Transaction.RESULT_ERROR)
                        {
                            DisplayError(t.ErrorMessage);
                        }

                        // A temporary error with a positive RetryRate stays BUSY and is
                        // rescheduled. Every other failure ends here.
                        if (log.Code == Transaction.RESULT_TEMP_ERROR && t.RetryRate > 0)
                        {
                            this.log.Debug("Retry transaction $ in # ms", t.DataName, t.RetryRate);
                            t.Schedule(t.RetryRate);
                        }
                        else
                        {
                            t.Status &= ~ProcessState.BUSY;

                            if (FailedCache == 0 || (t.Cacheable & Transaction.CACHE_FAILED) == 0)
                            {
                                remove = true;
                            }
                        }
                    }
                    
                    // Here we will be at the head of the queue, unless the queue was cleared while executing
                    if (transQueue.Count > 0 && transQueue.Peek() == t) transQueue.Dequeue();

                    this.log.Debug("Transaction execution done, new queue size #", null, transQueue.Count);

                    if (remove)
                    {
                        this.log.Debug("Removing transaction $", t.DataName, 0);
                        t.manager = null; // Removed from manager here!
                        transactions.Remove(t);
                    }
                    else
                    {
                        // New transaction completed, check if older ones needs to be removed from cache
                        CheckCached();
                    }

                    // Indications from above have been processed, tell clients they are done
                    if (log.Code != Transaction.RESULT_CANCELED) t.StatusUpdated();
                }

                // Forward log event of failed or successful transactions to listeners
                if (listener != null)
                {
                    // The event returned by Execute is reused for the listener, with its module
                    // and event text overwritten.
                    log.Module = Name;
                    log.Event = t.LogString();
                    listener.OnTransaction(log);
                }
            }
        }

        /// <summary>
        /// Resumes a paused transaction processing queue
        /// </summary>
        public void Resume(bool removeCurrent = false)
        {
            // Only a head that is not active is restarted. removeCurrent discards that head, such
            // as the one left by an authentication error.
            if (transQueue.Count > 0 && !transQueue.Peek().IsActive()) // Paused queue has non active head waiting
            {
                if (removeCurrent) 
                {
                    log.Debug("Resume transaction queue, deleting the paused transaction");
                    Transaction t = transQueue.Dequeue();
                    t.manager = null;
                    transactions.Remove(t);
                } 
                else 
                {
                    log.Debug("Resume transaction queue");
                }

                Status = 3;
                ExecuteTransactions();
            }
        }

        /// <summary>
        /// Sets the condition for a transaction to cancel and removes it from the queue so that its
        /// not executed. If cancel is requested on the currently executing transaction, the TransMan
        /// will handle and inform the client, otherwise the client should handle/remove the transaction
        /// </summary>
        /// <param name="trans">A reference to the active task to be cancelled</param> 
        /// <param name="remove">Remove the transaction if true, otherwise leave in the transaction list</param>
        public void CancelTransaction(Transaction trans, bool remove = false)
        {
            log.Debug("Cancel transaction $", trans.DataName);

            // An active transaction is left in the queue, and ExecuteTransactions dequeues it
            // afterwards only if it is still the head. Any other is filtered out by rebuilding the
            // queue, since Queue has no remove.
            if (!trans.IsActive() && transQueue.Contains(trans))
            {
                transQueue = new Queue<Transaction>(transQueue.Where(t => t != trans));
            }

            if (trans.tokenSource != null) 
            {
                trans.tokenSource.Cancel();
            }
            // Nulling the source after Cancel makes ExecuteTransactions treat any exception from
            // the running call as a cancellation.
            trans.tokenSource = null;
            trans.Status &= ~ProcessState.BUSY;
            
            if (remove) // Don't need to cache transactions the client cancelled
            {
                trans.manager = null;
                transactions.Remove(trans);
            }
        }

        /// <summary>
        /// Get the transaction that matches name, only need to do this if the client can't hold onto the
        /// previous reference to the transaction, e.g. during screen navigation.
        /// </summary>
        /// <param name="name"></param>
        public Transaction GetTransaction(String name)
        {
            // Returns the first match only, since several transactions can share a DataName.
            foreach (Transaction t in transactions)
            {
                if (t.DataName == name) return t;
            }

            return null;
        }

        /// <summary>
        /// Forcibly remove this transaction, cancelling existing ones. This is not a way
        /// to cancel extant queries normally, only syncs and other data trans
        /// </summary>
        /// <param name="trans"></param>
        public void RemoveTransaction(Transaction trans)
        {
            if (transactions.Contains(trans))
            {
                if ((trans.Status & ProcessState.BUSY) != 0)
                {
                    CancelTransaction(trans, true);
                    return;  // Cancel will clear the transaction in this case
                }

                log.Debug("Removing cached transaction $", trans.DataName);
                trans.manager = null;
                transactions.Remove(trans);
            }
        }

        public void RemoveTransactions(String name)
        {
            bool done = false;

            // The search restarts after each removal, because removing inside the foreach would
            // invalidate its enumerator. It ends because each pass removes the match, busy or not.
            while (!done)
            {
                Transaction match = null;

                foreach (Transaction t in transactions)
                {
                    if (t.DataName == name) 
                    { 
                        match = t; 
                        break; 
                    }
                }

                if (match != null) 
                { 
                    RemoveTransaction(match);
                }
                else 
                { 
                    done = true;
                }
            }
        }

        public void CancelTransactions()
        {
            log.Info("Cancel ALL transactions");

            // Only cancels. The transactions stay in the list without BUSY, so CheckCached can
            // evict them.
            transQueue.Clear();

            foreach (Transaction t in transactions)
            {
                if (t.tokenSource != null) t.tokenSource.Cancel();
                t.tokenSource = null;
                t.Status &= ~ProcessState.BUSY;
            }
        }

        public void RemoveTransactions()
        {
            log.Info("Removing all transactions from data layer");

            // The queue is cleared first, so a running loop finds it empty and neither dequeues
            // nor continues.
            transQueue.Clear();

            foreach (Transaction t in transactions)
            {
                if (t.tokenSource != null) t.tokenSource.Cancel();
                t.tokenSource = null;
                t.manager = null;
            }

            transactions.Clear();
        }

        protected void DisplayError(String errorMessage)
        {
            // An alert is shown only when a view manager is set and a message exists.
            if (Gui != null && errorMessage != null)
            {
                Gui.ShowAlert(ErrorTitle, errorMessage, LibStrings.common_button_ok);
            }
        }

    }
}
