/*
 * Presents a ChoiceItem as a single-selection picker over the item's choice labels. index
 * remembers the selection last known to the adapter, so OnIndexChanged can pass both the new and
 * the previous index to the model. read is cleared while code sets picker properties, so
 * SelectedIndexChanged raised by those writes is ignored. Refresh acts only on the parts named in
 * its flags: Enabled, Changed and Visible.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using VelriRen.XF.Views;
using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.XF.Adapters
{
    public class DropdownAdapter : InputAdapter
    {
        ChoiceItem model;
        DralavanPicker picker;
        /// <summary>
        /// -1 means no selection, the same convention Picker.SelectedIndex uses.
        /// </summary>
        int index = -1;
        bool read = true;

        public DropdownAdapter(ChoiceItem item) : base(item)
        {
            model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            read = false;
            IList<View> result = new List<View>();

            // The compact row, with the label on the left and the picker pushed to the end, is
            // used only when layout space is under 2 and the item asks for the minimal render
            // size. Otherwise a heading from CreateLabel and a full-width picker are stacked.
            if (layoutSpace < 2 && model.RenderSize == ViewItem.RENDERSIZE_MINIMAL)
            {
                StackLayout hori = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                };

                if (model.Label != null)
                {
                    Label label = new Label
                    {
                        Style = (Style)res["Heading4Style"],
                        Text = model.Label,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, LibStyles.Dims[11], 0)
                    };
                    hori.Children.Add(label);
                }

                picker = new DralavanPicker()
                {
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["PickerStyle"],
                    Image = "view_picker",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    IsEnabled = model.HasState(UIFlags.Enabled),
                };

                hori.Children.Add(picker);
                result.Add(hori);
            } else {
                View eh = CreateLabel(res);
                if (eh != null)
                {
                    result.Add(eh);
                }
                picker = new DralavanPicker()
                {
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["PickerStyle"],
                    Image = "view_picker",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsEnabled = model.HasState(UIFlags.Enabled),
                };

                result.Add(picker);
            }

            // The handler is attached after ItemsSource is set, and read is still false at this
            // point, so filling the picker reaches no model code.
            picker.ItemsSource = (System.Collections.IList)model.GetChoiceLabels();
            picker.SelectedIndexChanged += OnIndexChanged;
            read = true;

            return result;
        }

        protected override void RemoveImpl()
        {
            picker = null;
        }

        public override void Refresh(UIFlags flag = UIFlags.None)
        {
            if (picker == null)
                return;
            read = false;
            if ((flag & UIFlags.Enabled) != 0)
            {
                picker.IsEnabled = model.HasState(UIFlags.Enabled);
            }
            if ((flag & UIFlags.Changed) != 0)
            {
                IList<int> sel = model.GetSelected();
                // Only the first selected index is shown; a null or empty selection clears the
                // picker to -1. For example, GetSelected() returning [3, 5] selects 3.
                if (sel != null && sel.Count > 0)
                {
                    index = sel[0];
                } else
                {
                    index = -1;
                }

                picker.SelectedIndex = index;
            }

            if ((flag & UIFlags.Visible) != 0)
            {
                bool visible = true;
                // Without a viewItem the views stay visible.
                if (viewItem != null)
                {
                    visible = viewItem.HasState(UIFlags.Visible);
                }
                foreach (View v in viewImpl) {
                    v.IsVisible = visible;
                }
            }
            read = true;
        }

        public void OnIndexChanged(object sender, EventArgs e)
        {
            if (read)
            {
                // The model receives the new index first and the old one second. For example,
                // moving from 1 to 4 calls OnSelectionChanged(4, 1) and then stores 4.
                model.OnSelectionChanged(picker.SelectedIndex, index);
                index = picker.SelectedIndex;
            }
        }
    }
}
