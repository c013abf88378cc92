/*
 * Renders a choice item as one horizontal row of choices built by the list adapter. It keeps a set
 * of indexes that were disabled on their own. It reapplies them after each base enable refresh, so
 * they stay disabled whatever the item's state is.
 */
using System.Collections.Generic;
using VelriRen.UI.Model;
using VelriRen.XF.Views;
using Xamarin.Forms;

namespace VelriRen.XF.Adapters
{
    /// <summary>
    /// A segmented toggle: the choices of the item side by side in one row.
    /// </summary>
    public class ToggleChoiceAdapter : ChoiceListAdapter
    {
        private readonly HashSet<int> disabled = new HashSet<int>();

        public ToggleChoiceAdapter(ChoiceItem item) : base(item)
        {
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            foreach (View v in base.CreateImpl(layoutSpace, res))
            {
                // FillAndExpand lets the segments share the row's width, and the row's zero
                // spacing keeps them touching.
                v.HorizontalOptions = LayoutOptions.FillAndExpand;
                row.Children.Add(v);
            }
            return new List<View> { row };
        }

        public void SetSelected(int index)
        {
            // Exactly one frame ends up selected, and an index outside the range deselects them
            // all.
            for (int i = 0; i < clickableFrames.Count; i++)
            {
                if (i == index)
                    Select(clickableFrames[i], i);
                else
                    Deselect(clickableFrames[i], i);
            }
        }

        /// <summary>Enables or disables one choice; a disabled choice stays so when the item's state is refreshed.</summary>
        public void EnableItem(int index, bool enable)
        {
            if (enable)
                disabled.Remove(index);
            else
                disabled.Add(index);
            RefreshEnabled();
        }

        protected override void RefreshEnabled()
        {
            base.RefreshEnabled();
            // This runs after the base pass so these flags override it. Indexes are used as given,
            // so each one must lie within clickableFrames.
            foreach (int index in disabled)
                clickableFrames[index].StateFlags &= ~ClickableFrame.Flags.Enabled;
        }
    }
}
