/*
 * Binds a ToggleItem to a Xamarin.Forms CheckBox, with an optional label and info button.
 * CreateImpl builds the views and keeps the CheckBox in a field. Refresh copies the model's value
 * and enabled state onto the CheckBox. OnCheckedChanged writes the user's choice back as the
 * item's OnValue or OffValue. RemoveImpl drops the CheckBox reference, after which Refresh and
 * SetFocus do nothing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using VelriRen.UI;
using VelriRen.UI.Model;
using VelriRen.XF.Adapters;

namespace VelriRen.XF.Adapters
{
    public class CheckboxAdapter : InputAdapter
    {
        /// <summary>
        /// Typed reference to the same item passed to the base constructor, giving access to the
        /// toggle-specific members such as OnValue, OffValue and DisplayInfo.
        /// </summary>
        private ToggleItem model;
        CheckBox check;

        public CheckboxAdapter(ToggleItem item) : base(item)
        {
            model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            IList<View> result = new List<View>();

            StackLayout hori = null;

            // With less than two units of layout space (for example 0 or 1), the label, info
            // button and box share one horizontal row, returned as a single view. With 2 or more,
            // the label and box each go into the result as separate views.
            if (layoutSpace < 2)
            {
                hori = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal
                };
                result.Add(hori);
            }

            if (model.Label != null)
            {
                Label label = new Label
                {
                    Style = (Style)res["Heading4Style"],
                    Text = model.Label,
                    VerticalOptions = LayoutOptions.Center
                };

                if (hori == null)
                {
                    result.Add(label);
                }
                else
                {
                    hori.Children.Add(label);
                }
            }

            // The info button is only added in the row layout, so in the stacked layout Info is
            // not shown.
            if (hori != null && model.Info != null)
            {
                ImageButton info = new ImageButton()
                {
                    Source = "icon_info",
                    HeightRequest = LibStyles.Dims[19],
                    WidthRequest = LibStyles.Dims[19],
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };

                info.Clicked += (object s, EventArgs e) => {
                    model.DisplayInfo(null);
                };

                hori.Children.Add(info);
            }

            check = new CheckBox()
            {
                Color = (Color)res["WidgetColor"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            check.CheckedChanged += OnCheckedChanged;

            if (hori == null)
            {
                result.Add(check);
            }
            else
            {
                hori.Children.Add(check);
            }

            return result;
        }

        protected override void RemoveImpl()
        {
            check = null;
        }

        public override bool SetFocus()
        {
            if (check != null)
            {
                // Focus is taken only when the item has no metadata or its metadata marks it
                // required; otherwise focus is not claimed and false is returned.
                if (model.MetaData == null || model.MetaData.IsRequired())
                {
                    check.Focus();
                    model.SetState(UIFlags.Active);
                    return true;
                }
            }
            return false;
        }

        public override void Refresh(UIFlags flag = UIFlags.None)
        {
            if (check != null)
            {
                // Checked only when the value equals OnValue; a null value or any other value,
                // including OffValue, shows unchecked.
                check.IsChecked = model.Value != null && model.Value.Equals(model.OnValue);
                check.IsEnabled = model.HasState(UIFlags.Enabled);
                base.Refresh(flag);
            }
        }

        public void OnCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The box state maps to the two configured values rather than to a bool: checked
            // stores OnValue and unchecked stores OffValue.
            if (e.Value)
            {
                model.SetValue(model.OnValue);
            }
            else
            {
                model.SetValue(model.OffValue);
            }
        }
    }
}
