/*
 * Renders an action item as a tappable frame holding its label and an icon, and forwards each tap
 * to the item's OnClick. CreateImpl builds the frame and RemoveImpl drops it. Refresh copies the
 * item's Enabled state onto the frame's state flags, but only while the frame exists and only when
 * the refresh flag carries Enabled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using VelriRen.UI;
using VelriRen.UI.Model;
using VelriRen.XF.Views;

namespace VelriRen.XF.Adapters {
    /// <summary>
    /// Implementation of the Xamarin.Forms Task UI element
    /// A special button used to launch another form or run screen task
    /// </summary>
    public class NavButtonAdapter : XamAdapter {

        // Reference of data model
        private ActionItem model;
        /// <summary>
        /// Set by CreateImpl and cleared by RemoveImpl; Refresh treats null as having no views to
        /// update.
        /// </summary>
        private ClickableFrame button;

        // init delay
        private int INIT_REFRESH_DELAY = 50;

        // Styling control of url next button
        public string FieldStyle { get; set; } = "NavigateFieldStyle";

        public NavButtonAdapter(ActionItem item) : base(item) {
            model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res) {

            // Always create a button representation

            // Create main button to open a url
            string labelstyle = "NavigateTextStyle";
            string pressedColor = "LightPressedColor";
            string imagefile = "icon_arrow_light.png";
            // Only this exact key swaps the arrow for the open icon; the default key and any other
            // key keep the arrow.
            if (FieldStyle == "OpenFieldStyle") {
                imagefile = "icon_open_light.png";
            }

            Label buttonlabel = new Label() {
                Text = model.Label,
                Style = (Style)res[labelstyle],
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Image arrow = new Image() {
                Source = imagefile,
                WidthRequest = LibStyles.Dims[19],
                HeightRequest = LibStyles.Dims[19],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            StackLayout contents = new StackLayout() {
                Children = {
                    buttonlabel,
                    arrow
                },
                Orientation = StackOrientation.Horizontal
            };
            button = new ClickableFrame() {
                Style = (Style)res[FieldStyle],
                PressedColor = (Color)res[pressedColor],
                Padding = (Thickness)LibStyles.Dims[11],
                Content = contents
            };
            button.OnClick += delegate(ClickableFrame sender) {
                model.OnClick();
            };

            return new List<View>() { button };
        }

        protected override void RemoveImpl() {
            button = null;
        }

        public async override void Refresh(UIFlags flag = UIFlags.None) {
            base.Refresh(flag);

            // Give the form a moment before the actions enable
            if (flag == UIFlags.All) {
                // The method is async void, so a call with UIFlags.All returns to its caller here,
                // and the state update lands after the delay.
                await Task.Delay(INIT_REFRESH_DELAY);
            }

            // This null check runs after any delay, so it also covers RemoveImpl having run in the
            // meantime.
            if (button != null && (flag & UIFlags.Enabled) != 0) {
                button.StateFlags &= ~ClickableFrame.Flags.Enabled;
                if (model.HasState(UIFlags.Enabled)) {
                    button.StateFlags |= ClickableFrame.Flags.Enabled;
                }
                else {
                    button.StateFlags &= ~ClickableFrame.Flags.Enabled;
                }
            }
        }
    }
}
