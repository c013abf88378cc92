/*
 * Renders a form page as a centred clickable text link that calls the page's OnPageSelect when
 * tapped. Its styles come from the application-wide resources rather than from the dictionary
 * passed to CreateImpl. Refresh copies the page's Enabled state onto the link while the link
 * exists.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using VelriRen.XF.Views;

using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.XF.Adapters {
    /// <summary>
    /// Implementation of the XamPageRef view element
    /// A page ref is a representation of a forward navigation button
    /// </summary>
    public class PageRefAdapter : XamAdapter {

        // Reference of data model
        private FormPage model;
        private ClickableFrame button;

        public PageRefAdapter(FormPage item) : base(item) {
            model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res) {

            // Create button
            button = new ClickableFrame() {
                Style = (Style)Application.Current.Resources["ClickableAreaStyle"],
                BorderWidth = 0,
                HorizontalOptions = LayoutOptions.Center,
                Content = new Label() {
                    Style = (Style)Application.Current.Resources["ClickableTextStyle"],
                    Text = model.Label
                }
            };

            // Minimal pages get no padding and medium pages get Dims[11]; any other render size
            // keeps whatever padding the style sets.
            if(model.RenderSize == ViewItem.RENDERSIZE_MINIMAL) {
                button.Padding = 0;
            }
            else if(model.RenderSize == ViewItem.RENDERSIZE_MEDIUM) {
                button.Padding = LibStyles.Dims[11];
            }

            // Navigate forward
            button.OnClick += delegate (ClickableFrame sender) {
                model.OnPageSelect();
            };
            return new List<View>() { button };
        }

        public override void Refresh(UIFlags flag = UIFlags.None) {
            // When the link has not been created or has been removed, nothing runs, including the
            // base refresh.
            if (button != null) {
                // The enabled bit changes only when the flag carries Enabled, so other refreshes
                // keep the current state.
                if ((flag & UIFlags.Enabled) != 0) {
                    if (model.HasState(UIFlags.Enabled)) {
                        button.StateFlags |= ClickableFrame.Flags.Enabled;
                    }
                    else {
                        button.StateFlags &= ~ClickableFrame.Flags.Enabled;
                    }
                }

                base.Refresh(flag);
            }
        }

        protected override void RemoveImpl() {
            button = null;
        }
    }
}
