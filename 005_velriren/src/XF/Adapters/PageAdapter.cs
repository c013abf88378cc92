using Xamarin.Forms;

using System.Collections.Generic;

using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.XF.Adapters {

    /// <summary>
    /// Implementation of the XFPage view group adapter item
    /// A page essentially represents a higher level group which is reserved for the "Page Goal Pattern"
    /// </summary>
    public class PageAdapter : GroupAdapter {

        public PageAdapter(ViewGroup gm) : base(gm) { }

        /// <summary>
        /// OnShown goes to the group model. viewImpl is not set here, so the base Refresh does not
        /// change the visibility of a page's views.
        /// </summary>
        public override IList<View> CreateViews(int layoutSpace, ResourceDictionary res) {
            var view = CreateImpl(layoutSpace, res);
            viewGroup.OnShown(this);
            return view;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res) {

            // Views are returned flat rather than wrapped in a StackLayout, so the layout field
            // stays unset for a page.
            IList<View> viewList = new List<View>();

            // Display a header for the view
            if (viewGroup.Label != null) {

                // Add label
                Label label = new Label() {
                    Text = viewGroup.Label
                };

                // Style
                if (viewGroup.RenderSize == ViewItem.RENDERSIZE_EXPANSIVE) {
                    // Headings sit one level above a group's: Heading2 or Heading3 here, against
                    // Heading3 or Heading4.
                    label.Style = (Style)res["Heading2Style"];
                }
                else {
                    label.Style = (Style)res["Heading3Style"];
                }

                if(viewGroup.Info == null) {
                    label.Margin = new Thickness(0, 0, 0, LibStyles.Dims[12]);
                }

                viewList.Add(label);
            }

            // Add page information if available
            if(viewGroup.Info != null) {
                Label label = new Label() {
                    Style = (Style)res["BodyTextStyle"],
                    Text = viewGroup.Info,
                    Margin = new Thickness(0, 0, 0, LibStyles.Dims[12])
                };
                viewList.Add(label);
            }

            foreach (var action in content) {

                // Render the formitem in the page context
                var views = action.CreateViews(layoutSpace, res);

                // Add spacing
                if(views.Count > 0) {
                    views[views.Count - 1].Margin = new Thickness(0, 0, 0, action.GetMargin(viewGroup.RenderSize));
                }

                // Add generated view to the current page context
                foreach (var view in views) {
                    viewList.Add(view);
                }
            }

            return viewList;
        }
    }
}
