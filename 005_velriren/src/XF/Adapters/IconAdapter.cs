/*
 * Shows an optional heading label next to an icon image whose source is read from IconItem.GetIcon
 * during refresh. With a layout space below 2, both go into one horizontal StackLayout returned as
 * a single view; otherwise they are returned as separate views.
 */
namespace VelriRen.XF.Adapters
{
    using System.Collections.Generic;
    using VelriRen.UI;
    using VelriRen.UI.Model;
    using Xamarin.Forms;

    public class IconAdapter : XamAdapter
    {
        protected IconItem model;
        protected Image icon;

        public IconAdapter(IconItem item)
            :base(item)
        {
            model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            IList<View> views = new List<View>();
            StackLayout layout = null;
            if (layoutSpace < 2)
            {
                layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = LibStyles.Dims[11]
                };
                views.Add(layout);
            }

            if (model.Label != null)
            {
                Label lbl = new Label();
                lbl.Style = (Style)res["Heading4Style"];
                lbl.Text = model.Label;
                lbl.VerticalOptions = LayoutOptions.Center;

                if (layout == null)
                {
                    views.Add(lbl);
                }
                else
                {
                    layout.Children.Add(lbl);
                }
            }

            // No Source is set here, so the image stays blank until a Refresh that carries the
            // Changed flag.
            icon = new Image
            {
                HeightRequest = LibStyles.Dims[19],
                WidthRequest = LibStyles.Dims[19],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            if (layout == null)
            {
                views.Add(icon);
            }
            else
            {
                layout.Children.Add(icon);
            }

            return views;
        }

        protected override void RemoveImpl()
        {
            icon = null;
        }

        /// <summary>
        /// While icon is null, before CreateImpl or after RemoveImpl, this does nothing, and the
        /// base refresh is skipped too.
        /// </summary>
        public override void Refresh(UIFlags flag = UIFlags.None)
        {
            if (icon != null)
            {
                if ((flag & UIFlags.Changed) != 0)
                {
                    icon.Source = model.GetIcon();
                }

                base.Refresh(flag);
            }
        }
    }
}
