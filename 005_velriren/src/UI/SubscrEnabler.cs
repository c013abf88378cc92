/*
 * Enables a view item from a single boolean at one data path. Activation subscribes to the path
 * and reads its value, each update reads it again, and missing data counts as enabled.
 */
using VelriRen.Data;

namespace VelriRen.UI
{
    public class SubscrEnabler : ItemEnabler, IDataUpdateSubscriber
    {
        private readonly string path;

        public SubscrEnabler(UIFlags flag, string path) : base(flag)
        {
            this.path = path;
        }

        public override bool ActivateImpl(IModelHandle handle)
        {
            handle.AddSubscription(path, this);
            bool enabled = handle.GetBoolean(path, true);   // return true if data not found
            return enabled;
        }

        public override void Deactivate(IModelHandle handle)
        {
            handle.RemoveSubscription(this);
            // Clearing item keeps any later SetEnabled call from changing the view's flags.
            item = null;
        }

        public void OnDataValueUpdate(IModelHandle data)
        {
            bool enabled = data.GetBoolean(null, true);   // return true if data not found
            SetEnabled(enabled);
        }
    }
}
