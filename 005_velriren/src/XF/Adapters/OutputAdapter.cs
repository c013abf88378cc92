/*
 * Shows a data item as read-only text: an optional caption label plus a value label. With fewer
 * than two layout slots, both labels sit side by side in one horizontal stack that is returned as
 * a single view; otherwise they are returned as separate views. The value label starts empty and
 * is filled from the item's string value on refresh.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.XF.Adapters {
    /// <summary>
    /// Basic output element
    /// </summary>
    public class OutputAdapter : XamAdapter {

        // Reference of data model
        protected DataItem model;
        protected Label output;

        public OutputAdapter(DataItem m) : base(m) {
            model = m;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res) {

            IList<View> viewList = new List<View>();

            // Check if we want view in pair layout
            StackLayout pair = null;
            // For example, layoutSpace 1 or -1 gives a one-element list holding the pair, while
            // layoutSpace 2 with a caption gives a two-element list.
            if (layoutSpace < 2) {
                pair = new StackLayout() {
                    Orientation = StackOrientation.Horizontal
                };
                viewList.Add(pair);
            }

            if(model.Label != null) {

                // Attach a label
                Label lbl = new Label() {
                    Style = (Style)res["SmallLabelStyle"],
                    Text = model.Label,
                    VerticalOptions = LayoutOptions.Center
                };

                // Save in grid if only one slot is available
                if(pair == null) {
                    viewList.Add(lbl);
                }
                else {
                    pair.Children.Add(lbl);
                }
            }

            output = new Label() {
                Style = (Style)res["SmallTextStyle"],
                Text = "",
                VerticalOptions = LayoutOptions.Center
            };

            // Save in grid if only one slot is available
            if (pair == null) {
                viewList.Add(output);
            }
            else {
                pair.Children.Add(output);
            }

            return viewList;
        }

        protected override void RemoveImpl() {
            output = null;
        }

        public override void Refresh(UIFlags flag = UIFlags.None) {

            // The text is rewritten only when the views exist and the flag carries Changed; any
            // other flag leaves the shown value as it is.
            if (output != null && (flag & UIFlags.Changed) != 0) {
                output.Text = model.GetValueAsString();
            }
        }
    }
}
