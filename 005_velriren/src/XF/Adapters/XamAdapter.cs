using System;
using System.Collections.Generic;
using VelriRen.UI;
using Xamarin.Forms;

namespace VelriRen.XF.Adapters
{
    /// <summary>
    /// Base of the Xamarin adapters: creates the views of a ViewItem and keeps them in step with its state.
    /// </summary>
    public abstract class XamAdapter : IAdapter
    {
        protected ViewItem viewItem;
        protected IList<View> viewImpl;

        protected XamAdapter(ViewItem vi)
        {
            viewItem = vi;
        }

        protected abstract IList<View> CreateImpl(int layoutSpace, ResourceDictionary res);

        protected virtual void RemoveImpl()
        {
        }

        /// <summary>
        /// Create the views and join the item to this adapter (its data subscriptions start here).
        /// </summary>
        public virtual IList<View> CreateViews(int layoutSpace, ResourceDictionary res)
        {
            // Views exist before OnShown, so updates the item sends on joining already find
            // viewImpl set.
            viewImpl = CreateImpl(layoutSpace, res);
            viewItem?.OnShown(this);
            return viewImpl;
        }

        public virtual void Refresh(UIFlags flag = UIFlags.None)
        {
            // Only a Visible flag changes visibility; an adapter without an item always shows its
            // views.
            if ((flag & UIFlags.Visible) != 0 && viewImpl != null)
            {
                bool vis = viewItem == null || viewItem.HasState(UIFlags.Visible);
                foreach (View v in viewImpl)
                {
                    v.IsVisible = vis;
                }
            }
        }

        public virtual void OnRemoved()
        {
            // The item is told first, then the subclass drops its views, and viewImpl is cleared
            // so a later Refresh touches nothing.
            viewItem?.OnHidden(this);
            RemoveImpl();
            viewImpl = null;
        }

        public virtual bool SetFocus()
        {
            return false;
        }

        /// <summary>
        /// Default gap below an item, the same for every render size.
        /// </summary>
        public virtual double GetMargin(int renderSize)
        {
            return LibStyles.Dims[12];
        }

        /// <summary>
        /// The item's label as a header, with an info button when the item has info; null without a label.
        /// </summary>
        protected View CreateLabel(ResourceDictionary res)
        {
            // Without a label this returns null, and callers must check for that.
            if (viewItem?.Label == null)
            {
                return null;
            }
            Label label = new Label
            {
                Style = (Style)res["Heading4Style"],
                Text = viewItem.Label,
                VerticalOptions = LayoutOptions.Center
            };
            if (viewItem.Info == null)
            {
                return label;
            }
            ImageButton info = new ImageButton()
            {
                Source = "icon_info",
                HeightRequest = LibStyles.Dims[19],
                WidthRequest = LibStyles.Dims[19],
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            info.Clicked += (object s, EventArgs e) => viewItem.DisplayInfo(null);
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { label, info }
            };
        }
    }
}
