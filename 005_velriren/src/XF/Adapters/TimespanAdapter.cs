using VelriRen.UI.Model;

namespace VelriRen.XF.Adapters
{
    /// <summary>
    /// A duration, typed as a number in the item's unit.
    /// </summary>
    public class TimespanAdapter : InputAdapter
    {
        /// <summary>
        /// All behaviour comes from InputAdapter; this only restricts the item to a TimespanItem.
        /// </summary>
        public TimespanAdapter(TimespanItem item) : base(item)
        {
        }
    }
}
