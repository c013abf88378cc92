/*
 * Binds a text entry to a DataItem in both directions. Typed text goes through Entry_TextChanged
 * to DataItem.SetValue, and text the item rejects is kept in invalidValue. Refresh writes the
 * item's value, or the rejected text, back into the entry with listenerEnabled switched off so
 * that the write does not loop back into SetValue. Refresh also colours the border by validity or
 * focus and shows or hides the error label. Focus and completion events set the item's Active
 * state and call OnDone.
 */
namespace VelriRen.XF.Adapters
{
    using System.Collections.Generic;
    using VelriRen.UI;
    using VelriRen.UI.Model;
    using VelriRen.XF.Views;
    using Xamarin.Forms;

    public class InputAdapter : XamAdapter
    {
        protected DataItem dataItem;
        private DralavanEntry entry;
        private Label error;
        /// <summary>
        /// The last text the item refused, or null once a value is accepted; when Refresh writes
        /// the entry, this takes precedence over the item's value.
        /// </summary>
        protected string invalidValue;
        /// <summary>
        /// Set to false only while Refresh assigns entry.Text.
        /// </summary>
        protected bool listenerEnabled = true;

        public InputAdapter(DataItem m)
            :base(m)
        {
            dataItem = m;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            IList<View> ret = new List<View>();
            // Compact form: a layout space below 2 together with the minimal render size gives one
            // horizontal row with an optional label and a fixed-width centred entry, and no error
            // label.
            if (layoutSpace < 2 && dataItem.RenderSize == ViewItem.RENDERSIZE_MINIMAL)
            {
                StackLayout sl = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                if (dataItem.Label != null)
                {
                    Label lbl = new Label
                    {
                        Style = (Style)res["Heading4Style"],
                        Text = dataItem.Label,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0,0,LibStyles.Dims[11],0)
                    };
                    sl.Children.Add(lbl);
                }

                entry = new DralavanEntry
                {
                    Style = (Style)res["InputStyle"],
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = LibStyles.Dims[29],
                    HorizontalTextAlignment = TextAlignment.Center,
                    IsEnabled = dataItem.HasState(UIFlags.Enabled)
                };

                sl.Children.Add(entry);

                ret.Add(sl);
            }
            else
            {
                // CreateLabel may return null, in which case no header view is added.
                View header = CreateLabel(res);
                if (header != null)
                {
                    ret.Add(header);
                }

                entry = new DralavanEntry
                {
                    Style = (Style)res["InputStyle"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsEnabled = dataItem.HasState(UIFlags.Enabled)
                };

                ret.Add(entry);

                // The error label starts hidden and Refresh decides when to show it; a 1x1
                // transparent BoxView follows it.
                if (dataItem.InvalidString != null)
                {
                    error = new Label
                    {
                        Text = dataItem.InvalidString,
                        Style = (Style)res["SmallTextStyle"],
                        TextColor = (Color)res["ColorStatusRedFront"],
                        IsVisible = false
                    };

                    ret.Add(error);

                    BoxView bv = new BoxView
                    {
                        Color = Color.Transparent,
                        WidthRequest = 1,
                        HeightRequest = 1
                    };

                    ret.Add(bv);
                }
            }

            // Every MetaData value, including null, gets the text keyboard.
            switch (dataItem.MetaData)
            {
                default:
                    entry.Keyboard = Keyboard.Text;
                    break;
            }

            entry.IsTextPredictionEnabled = false;
            entry.IsSpellCheckEnabled = false;
            entry.ReturnType = ReturnType.Next;
            entry.TextChanged += Entry_TextChanged;
            entry.Completed += Entry_Completed;
            entry.Focused += Entry_Focused;
            entry.Unfocused += Entry_Unfocused;

            return ret;
        }

        protected override void RemoveImpl()
        {
            entry = null;
        }

        public override bool SetFocus()
        {
            if (entry != null)
            {
                // Only items with no metadata, or whose metadata reports IsRequired, accept focus,
                // so a group's SetFocus passes over the others.
                if (dataItem.MetaData == null || dataItem.MetaData.IsRequired())
                {
                    entry.Focus();
                    dataItem.SetState(UIFlags.Active);
                    return true;
                }
            }
            return false;
        }

        public override void Refresh(UIFlags flag = UIFlags.None)
        {
            if (entry != null)
            {
                if ((flag & UIFlags.Enabled) != 0)
                {
                    entry.IsEnabled = dataItem.HasState(UIFlags.Enabled);
                }

                // Text precedence is the rejected text, then Value.ToString(), then empty. For
                // example, after SetValue refused "12x", the entry keeps showing "12x" instead of
                // reverting to the stored value.
                if ((flag & UIFlags.Changed) != 0)
                {
                    listenerEnabled = false;
                    if (invalidValue != null)
                    {
                        entry.Text = invalidValue;
                    }
                    else if (dataItem.Value != null)
                    {
                        entry.Text = dataItem.Value.ToString();
                    }
                    else
                    {
                        entry.Text = "";
                    }
                    listenerEnabled = true;
                }

                // The border and error logic below runs on every Refresh, whatever flag was
                // passed.
                bool showError = false;
                // When the item has metadata and there is any rejected or stored value, the border
                // is thick and its colour follows the Valid state. Otherwise the border is thin
                // and uses the focus colour while the item is Active.
                if (dataItem.MetaData != null && (invalidValue != null || dataItem.Value != null))
                {
                    showError = true;
                    entry.ThickBorder = true;
                    if (dataItem.HasState(UIFlags.Valid))
                    {
                        entry.BorderColor = (Color)Application.Current.Resources["ColorStatusGreenFront"];
                    }
                    else
                    {
                        entry.BorderColor = (Color)Application.Current.Resources["ColorStatusRedFront"];
                    }
                }
                else
                {
                    entry.ThickBorder = false;
                    if (dataItem.HasState(UIFlags.Active))
                    {
                        entry.BorderColor = (Color)Application.Current.Resources["InputFocusColor"];
                    }
                    else
                    {
                        entry.BorderColor = (Color)Application.Current.Resources["InputBorderColor"];
                    }
                }

                if ((flag & UIFlags.Visible) != 0)
                {
                    bool vis = true;
                    if (viewItem != null)
                    {
                        vis = viewItem.HasState(UIFlags.Visible);
                    }

                    foreach (View v in viewImpl)
                    {
                        v.IsVisible = vis;
                    }
                }

                // The error label appears only when the border is in validity mode, the item is
                // Visible, and the item is not Valid.
                if (error != null)
                {
                    if (showError && dataItem.HasState(UIFlags.Visible))
                    {
                        error.IsVisible = !dataItem.HasState(UIFlags.Valid);
                    }
                    else
                    {
                        error.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Text assigned by Refresh is ignored here, because listenerEnabled is false during that
        /// assignment.
        /// </summary>
        protected void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (listenerEnabled)
            {
                if (dataItem.SetValue(e.NewTextValue))
                {
                    invalidValue = null;
                }
                else
                {
                    invalidValue = e.NewTextValue;
                }
            }
        }

        /// <summary>
        /// Pressing the return key ends input on the item, with no argument passed to OnDone.
        /// </summary>
        protected void Entry_Completed(object sender, System.EventArgs e)
        {
            dataItem.OnDone(null);
        }

        protected void Entry_Focused(object sender, FocusEventArgs e)
        {
            dataItem.SetState(UIFlags.Active);
        }

        protected void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            dataItem.RemoveState(UIFlags.Active);
        }
    }
}
