/*
 * Renders a MenuList as one tappable row per menu item, each a ClickableFrame holding the item's
 * label and an arrow icon. Frames are registered through AddFrame in MenuItems order, so a clicked
 * frame's position equals its item's index and is passed straight to model.OnItemClicked. With a
 * layout space of exactly 1, the rows are stacked in one vertical StackLayout returned as a single
 * view. Any other value returns each row as its own view.
 */
namespace VelriRen.XF.Adapters
{
    using System.Collections.Generic;
    using VelriRen.UI.Model;
    using VelriRen.XF.Views;
    using Xamarin.Forms;

    public class MenuListAdapter : FrameListAdapter
    {
        protected MenuList model;

        public MenuListAdapter(MenuList ml)
            :base(ml)
        {
            model = ml;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            IList<View> views = new List<View>();
            StackLayout layout = null;

            if (layoutSpace == 1)
            {
                layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
            }

            string menuItemStyle = "NavigateTextStyle";
            string pressedStyle = "LightPressedColor";
            string iconStr = "icon_arrow_light.png";
            foreach (MenuItem mi in model.MenuItems)
            {
                Label lbl = new Label
                {
                    Style = (Style)res[menuItemStyle],
                    Text = mi.Label,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                Image icon = new Image
                {
                    Source = iconStr,
                    WidthRequest = LibStyles.Dims[3],
                    HeightRequest = LibStyles.Dims[3],
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };

                StackLayout hor = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                hor.Children.Add(lbl);
                hor.Children.Add(icon);

                // The frame style is looked up by the name in the model's ItemStyle, so that key
                // must exist in res.
                ClickableFrame cf = new ClickableFrame
                {
                    Style = (Style)res[model.ItemStyle],
                    PressedColor = (Color)res[pressedStyle],
                    Padding = LibStyles.Dims[11],
                    Content = hor
                };

                AddFrame(cf);

                if (layout == null)
                {
                    views.Add(cf);
                }
                else
                {
                    layout.Children.Add(cf);
                }
            }

            if (layout != null)
            {
                views.Add(layout);
            }

            return views;
        }

        /// <summary>
        /// index is the frame's position from AddFrame, which matches the item's position in
        /// MenuItems.
        /// </summary>
        protected override void OnFrameClicked(ClickableFrame sender, int index)
        {
            model.OnItemClicked(index);
        }
    }
}
