/*
 * Renders an ActionItem as a single Xamarin Forms Button whose enabled state follows the model and
 * whose clicks are forwarded to the model's OnClick. The button exists only between CreateImpl and
 * RemoveImpl, and Refresh uses its presence to decide whether there is anything to update.
 */
using System;
using System.Collections.Generic;
using VelriRen.Log;
using VelriRen.UI;
using VelriRen.UI.Model;
using Xamarin.Forms;

namespace VelriRen.XF.Adapters
{
    public class ButtonAdapter : XamAdapter
    {
        private ActionItem model;
        private Button? button;

        public ButtonAdapter(ActionItem item) : base(item)
        {
            this.model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            // Minimal items use the mini style with padding taken from LibStyles.Dims; others use
            // the normal style with a fixed width request from the same table.
            if (this.model.RenderSize == ViewItem.RENDERSIZE_MINIMAL)
            {
                this.button = new Button
                {
                    Style = (Style)res["MiniButtonStyle"],
                    Text = this.model.Label,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(LibStyles.Dims[11], LibStyles.Dims[10]),
                    IsEnabled = this.model.HasState(UIFlags.Enabled)
                };
            }
            else
            {
                this.button = new Button
                {
                    Style = (Style)res["ButtonStyle"],
                    Text = this.model.Label,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = LibStyles.Dims[16],
                    IsEnabled = this.model.HasState(UIFlags.Enabled)
                };
            }
            this.button.Clicked += (object? sender, EventArgs e) =>
            {
                this.model.OnClick();
            };
            return new List<View> { this.button };
        }

        protected override void RemoveImpl()
        {
            this.button = null;
        }

        public override void Refresh(UIFlags flag = UIFlags.None)
        {
            // When the button has been removed or not yet created, the refresh is skipped
            // entirely, including the base call.
            if (this.button != null)
            {
                this.button.IsEnabled = this.model.HasState(UIFlags.Enabled);
                base.Refresh(flag);
            }
        }
    }
}
