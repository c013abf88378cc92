/*
 * Lists data items of type T as tappable frames built by a caller-supplied CreateItem factory,
 * with no model item behind the list. CreateImpl builds the container once: an optional
 * empty-state label, then a vertical stack. The stack is wrapped in a ScrollView when Scroll is
 * set, and in an AbsoluteLayout with a centred busy indicator when Indicator is set. SetData
 * replaces all rows on each call, and taps are forwarded through OnItemClicked, optionally marking
 * a single selection first. CreateImpl must run before SetData, which writes to layout.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using VelriRen.XF.Views;

namespace VelriRen.XF.Adapters
{
    public class DynamicListAdapter<T> : FrameListAdapter
    {
        protected StackLayout layout;
        protected ActivityIndicator indicator;
        protected Label emptyLabel;

        public delegate void ItemClickedDelegate(int index);
        public delegate ClickableFrame ItemFactory(T item);

        /// <summary>
        /// Scroll, Indicator and EmptyLabel are read only by CreateImpl, so setting them afterwards
        /// does not change the built views. MarkSelect is read on each tap.
        /// </summary>
        public bool Scroll { get; set; } = true;
        public bool Indicator { get; set; } = true;
        public bool MarkSelect { get; set; }
        public string EmptyLabel { get; set; }

        public event ItemClickedDelegate OnItemClicked;
        public ItemFactory CreateItem;

        /// <summary>
        /// Null goes to the base because rows come from SetData rather than from a model item.
        /// </summary>
        public DynamicListAdapter() : base(null) { }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            IList<View> result = new List<View>();

            if (EmptyLabel != null)
            {
                emptyLabel = new Label
                {
                    Style = (Style)res["LargeTextStyle"],
                    Text = EmptyLabel,
                    IsVisible = false
                };
                result.Add(emptyLabel);
            }

            if (Indicator)
            {
                indicator = new ActivityIndicator
                {
                    Style = (Style)res["ActIndStyle"],
                    IsRunning = true
                };
            }

            layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            View content = layout;

            // The stack is given vertical fill only when it sits inside the scroll view.
            if (Scroll)
            {
                layout.VerticalOptions = LayoutOptions.FillAndExpand;

                content = new ScrollView
                {
                    Content = layout,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
            }

            if (Indicator)
            {
                AbsoluteLayout al = new AbsoluteLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The content stretches over the whole AbsoluteLayout through proportional bounds
                // of 1 by 1. The indicator gets only a proportional position, at the centre.
                AbsoluteLayout.SetLayoutBounds(content, new Rectangle(0.5, 0.5, 1, 1));
                AbsoluteLayout.SetLayoutFlags(content, AbsoluteLayoutFlags.All);
                al.Children.Add(content);

                AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, indicator.Width, indicator.Height));
                AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                al.Children.Add(indicator);

                result.Add(al);
            }
            else
            {
                result.Add(content);
            }
            return result;
        }

        /// <summary>
        /// This override has no body, so a call here changes no visibility.
        /// </summary>
        protected override void RefreshVisible()
        {
        }

        public void SetActive(bool active)
        {
            // Only shows or hides the indicator; IsRunning stays true from CreateImpl.
            if (indicator != null)
                indicator.IsVisible = active;
        }

        /// <summary>
        /// Keeps a single selection: an existing lone selection is deselected before the frame at
        /// index is selected.
        /// </summary>
        public void SetSelection(int index)
        {
            if (selectedIndices.Count == 1)
            {
                int deselect = selectedIndices[0];
                ClickableFrame dClick = clickableFrames[deselect];
                Deselect(dClick, deselect);
            }
            Select(clickableFrames[index], index);
        }

        public int GetSelection()
        {
            if (selectedIndices.Count == 1)
            {
                return selectedIndices[0];
            }
            return -1;
        }

        public void SetData(IList<T> items)
        {
            layout.Children.Clear();
            ClearFrames();

            // A null or empty list hides the stack and shows the empty label, if one was
            // configured.
            if (items == null || items.Count == 0)
            {
                layout.IsVisible = false;
                if (emptyLabel != null)
                {
                    emptyLabel.IsVisible = true;
                }
            }
            else
            {
                layout.IsVisible = true;
                if (emptyLabel != null)
                {
                    emptyLabel.IsVisible = false;
                }

                foreach (T item in items)
                {
                    // When the factory returns null, that item gets no row.
                    ClickableFrame cframe = CreateItem(item);
                    if (cframe != null)
                    {
                        AddFrame(cframe);
                        layout.Children.Add(cframe);
                    }
                }
                // The full refresh runs only when the list had items.
                Refresh(UI.UIFlags.All);
            }
        }

        protected override void OnFrameClicked(ClickableFrame sender, int index)
        {
            if (MarkSelect)
            {
                SetSelection(index);
            }
            OnItemClicked?.Invoke(index);
        }
    }
}
