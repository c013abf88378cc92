/*
 * Shows a ToggleItem as its label above a row that holds an on/off text and a switch. Flipping the
 * switch writes the item's OnValue or OffValue. Refresh reads the value back, compares it with
 * OnValue, and sets the switch, its enabled state and the text.
 */
using System.Collections.Generic;
using VelriRen.UI;
using VelriRen.UI.Model;
using Xamarin.Forms;

namespace VelriRen.XF.Adapters
{
    /// <summary>
    /// The expansive toggle: a switch beside the item's label and its on/off label.
    /// </summary>
    public class ToggleAdapter : XamAdapter
    {
        private ToggleItem model;
        private Switch toggle;
        private Label state;

        public ToggleAdapter(ToggleItem item) : base(item)
        {
            model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            IList<View> result = new List<View>();
            View eh = CreateLabel(res);
            if (eh != null)
            {
                result.Add(eh);
            }
            state = new Label { Style = (Style)res["BodyTextStyle"], VerticalOptions = LayoutOptions.Center };
            toggle = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand, OnColor = (Color)res["WidgetColor"] };
            toggle.Toggled += (s, e) => model.SetValue(e.Value ? model.OnValue : model.OffValue);
            result.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { state, toggle } });
            return result;
        }

        protected override void RemoveImpl()
        {
            // Refresh does nothing once toggle is null, so views that have been removed are no
            // longer updated.
            toggle = null;
        }

        public override void Refresh(UIFlags flag = UIFlags.None)
        {
            if (toggle != null)
            {
                // Any value other than OnValue, including null, shows as off.
                toggle.IsToggled = model.Value != null && model.Value.Equals(model.OnValue);
                toggle.IsEnabled = model.HasState(UIFlags.Enabled);
                state.Text = toggle.IsToggled ? model.OnLabel : model.OffLabel;
                base.Refresh(flag);
            }
        }
    }
}
