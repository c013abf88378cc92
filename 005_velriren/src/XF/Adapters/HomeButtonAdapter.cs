/*
 * Builds a centred, always-enabled tappable frame holding a home icon and an underlined home
 * label. When built from a DralavanViewModel, a tap clears the view model's stack. When built from
 * an ActionItem, a tap calls that item's OnClick.
 */
namespace VelriRen.XF.Adapters
{
    using System.Collections.Generic;
    using VelriRen.App;
    using VelriRen.UI;
    using VelriRen.UI.Model;
    using VelriRen.XF.Views;
    using Xamarin.Forms;

    public class HomeButtonAdapter : XamAdapter
    {
        private ActionItem model;
        private ClickableFrame button;
        private DralavanViewModel viewModel;

        public HomeButtonAdapter(ActionItem item)
            :base(item)
        {
            model = item;
        }

        /// <summary>
        /// Passes an ActionItem built from null arguments to the base; having viewModel set is what
        /// selects the stack-clearing click in CreateImpl.
        /// </summary>
        public HomeButtonAdapter(DralavanViewModel vm)
            :this(new ActionItem(null, null, null))
        {
            viewModel = vm;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            Image img = new Image
            {
                Source = "bar_home.png",
                WidthRequest = LibStyles.Dims[19],
                HeightRequest = LibStyles.Dims[19],
                VerticalOptions = LayoutOptions.Center
            };

            Label lbl = new Label
            {
                Style = (Style)res["LabelStyle"],
                Text = LibStrings.common_form_home,
                TextDecorations = TextDecorations.Underline,
                VerticalOptions = LayoutOptions.Center
            };

            StackLayout sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            sl.Children.Add(img);
            sl.Children.Add(lbl);

            button = new ClickableFrame
            {
                Style = (Style)res["ClickableAreaStyle"],
                BorderWidth = 0,
                Content = sl,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, LibStyles.Dims[30])
            };

            button.StateFlags |= ClickableFrame.Flags.Enabled;
            // The click action is chosen here, when the button is created; setting viewModel later
            // does not change a button that already exists.
            if (viewModel != null)
            {
                button.OnClick += (ClickableFrame sender) =>
                {
                    viewModel.ClearStack();
                };
            }
            else
            {
                button.OnClick += (ClickableFrame sender) =>
                {
                    model.OnClick();
                };
            }

            return new List<View> { button };
        }

        /// <summary>
        /// Only the frame reference is dropped.
        /// </summary>
        protected override void RemoveImpl()
        {
            button = null;
        }
    }
}
