using System;
using System.Collections.Generic;
using VelriRen.Data.Model;

namespace VelriRen.Data
{
    /// <summary>
    /// Feeds data into its model group (contextPath/Name of RootHandle.AddDataProvider).
    /// It is active while at least one subscriber has activated it; the first activation starts it
    /// with that subscriber's config node, the last removal stops it.
    /// </summary>
    public abstract class DataProvider
    {
        public string Name { get; }

        protected IModelHandle handle;
        protected IDataNode config;
        /// <summary>
        /// One config node per subscriber; the count is the activation count.
        /// </summary>
        private readonly Dictionary<IDataUpdateSubscriber, IDataNode> subscribers = new Dictionary<IDataUpdateSubscriber, IDataNode>();

        protected DataProvider(string name)
        {
            Name = name;
        }

        public abstract bool NeedsConfig();
        public abstract void OnStart(IDataHandle configs);
        public abstract void OnConfigUpdate(IDataHandle configs);
        public abstract void OnStop();

        /// <summary>
        /// Take the model handle, from the argument or from the instance it replaces.
        /// </summary>
        public void Init(IModelHandle h, DataProvider old = null)
        {
            // A handle passed in wins over the replaced instance's handle.
            handle = h ?? old?.handle;
            if (old != null)
            {
                config = old.config;
                // The activations are copied without starting; Restart starts them.
                foreach (var s in old.subscribers)
                    subscribers[s.Key] = s.Value;
            }
        }

        public int ActivationCount()
        {
            return subscribers.Count;
        }

        public void AddSubscr(IDataUpdateSubscriber sub, IDataNode cfg)
        {
            // Checked before any state changes, so a rejected add leaves the provider as it was.
            if (NeedsConfig() && cfg == null)
                throw new DataNotFoundException(Name, DataNotFoundException.REASON_MISSING);
            bool start = subscribers.Count == 0;
            // Adding the same subscriber again replaces its config without counting twice.
            subscribers[sub] = cfg;
            // The latest subscriber's config becomes the provider's config, even while others
            // remain.
            config = cfg;
            if (start)
            {
                try
                {
                    Start();
                }
                catch
                {
                    // The failed subscriber is dropped so the count returns to zero and the next
                    // add tries to start again.
                    subscribers.Remove(sub);
                    throw;
                }
            }
            else
                OnConfigUpdate(new BasicHandle(cfg));
        }

        public void RemoveSubscr(IDataUpdateSubscriber sub)
        {
            // An unknown subscriber changes nothing; only removing the last one stops the
            // provider.
            if (subscribers.Remove(sub) && subscribers.Count == 0)
                Stop();
        }

        /// <summary>
        /// Stop the provider and forget its subscribers.
        /// </summary>
        public void Clear()
        {
            bool active = subscribers.Count > 0;
            subscribers.Clear();
            // The subscribers are already cleared, so a failing stop still leaves the provider
            // inactive.
            if (active)
                Stop();
        }

        /// <summary>
        /// Start again with the activations taken over from the replaced instance.
        /// </summary>
        public void Restart()
        {
            // Without activations nothing starts.
            if (subscribers.Count > 0)
                Start();
        }

        private void Start()
        {
            try
            {
                OnStart(new BasicHandle(config));
            }
            catch (DataNotFoundException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DataProviderException("DataProvider " + Name + " could not start", e);
            }
        }

        private void Stop()
        {
            try
            {
                OnStop();
            }
            catch (Exception e)
            {
                throw new DataProviderException("DataProvider " + Name + " could not stop", e);
            }
        }
    }

    public class DataProviderException : Exception
    {
        public DataProviderException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
