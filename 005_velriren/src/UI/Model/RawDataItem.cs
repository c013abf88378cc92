using VelriRen.Data;

namespace VelriRen.UI.Model
{

    public class RawDataItem : ViewItem
    {

        public RawDataItem(string id = null, string dataPath = null, bool dynamic = false) : base(id, dataPath)
        {
            Dynamic = dynamic;
        }

        public IDataHandle NodeHandle
        {
            get
            {
                // Wrap around the returned node(s)
                return modelHandle.GetChildHandle();
            }
        }

        // On screen dynamically updated to reflect meaningful changes in content
        public bool Dynamic { get; set; }

        // When ad != null (from Fragment)
        public override void OnShown(IAdapter ad)
        {
            base.OnShown(ad);
            // Subscribes only Dynamic items, after the base has handled the show.
            if (Dynamic)
                modelHandle?.AddSubscription(this);
        }
        public override void OnHidden(IAdapter ad)
        {
            // Unsubscribes before the base hide runs, reversing the order used in OnShown.
            if (Dynamic)
                modelHandle?.RemoveSubscription(this);
            base.OnHidden(ad);
        }

    }

}
