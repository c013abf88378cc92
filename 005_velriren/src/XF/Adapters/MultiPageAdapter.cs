using System;

using Xamarin.Forms;
using VelriRen.UI;
using VelriRen.UI.Model;
using VelriRen.XF.Views;


namespace VelriRen.XF.Adapters {
    /// <summary>
    /// Implementation of the XFmultiPage adapter
    /// </summary>
    public class MultiPageAdapter : FormAdapter {

        // Adapter has a reference of the page model
        private MultiPageModel multiModel;

        // Views
        private ClickableFrame back;
        private Button next;

        /// <summary>
        /// The same model is kept here with its MultiPageModel type so the page navigation calls
        /// below can reach it.
        /// </summary>
        public MultiPageAdapter(MultiPageModel mpm, AdapterFactory af) : base(mpm, af) {
            multiModel = mpm;
        }

        /// <summary>
        /// Setup the display
        /// </summary>
        /// <param name="parent">Parent layout which will host this page content</param>
        public override void CreateViews(StackLayout parent, ResourceDictionary res) {
            // Every style below is read from this dictionary, so each key used must exist in it.
            resDir = res;

            // Load the navigation controls

            // Create a action bar using grid
            Grid actionBar = new Grid() {
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength (0, GridUnitType.Auto) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                },
                RowSpacing = 0,
                ColumnSpacing = LibStyles.Dims[12],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(LibStyles.Dims[15], 0, LibStyles.Dims[15], LibStyles.Dims[15])
            };

            // Create back button
            back = new ClickableFrame() {
                Style = (Style)resDir["ClickableAreaStyle"],
                BorderWidth = 0,
                Padding = LibStyles.Dims[11],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                StateFlags = ClickableFrame.Flags.Enabled,
                Content = new Label() {
                    Style = (Style)resDir["ClickableTextStyle"],
                    Text = LibStrings.common_form_prev
                }
            };
            // Back and next only report to the model; page changes and the button updates that
            // follow are left to the model and to Refresh.
            back.OnClick += delegate(ClickableFrame sender) {
                multiModel.OnBackButton();
            };
            actionBar.Children.Add(back, 0, 0);

            next = new Button() {
                Style = (Style)resDir["ButtonStyle"],
                Text = LibStrings.common_form_next,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            next.Clicked += delegate(object sender, EventArgs args) {
                multiModel.OnNextButton();
            };
            actionBar.Children.Add(next, 1, 0);

            // Create display of "goal pages" stack.
            layout = new StackLayout() {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(LibStyles.Dims[15], LibStyles.Dims[15], LibStyles.Dims[15], 0)
            };

            // Create a scroll view to scroll through all content in a page
            scroll = new ScrollView() {
                AutomationId = SCROLL_ID,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = layout
            };

            // Add all views to parent
            parent.Children.Add(scroll);
            // The action bar is added after the scroll view, so it sits below the page content in
            // the parent stack.
            parent.Children.Add(actionBar);
        }

        /// <summary>
        /// Update the display
        /// </summary>
        public override void Refresh(UIFlags flag = UIFlags.None) {
            // The base refresh runs first; the button state below is applied on top of it.
            base.Refresh(flag);

            // Hide back button as appropriate
            back.IsVisible = multiModel.PreviousPageIndex() > -1;

            // The finishing label shows on the last page (no next index, -1), or early when the
            // form is both completed and valid while pages remain.
            if (multiModel.NextPageIndex() == -1 || (model.HasState(UIFlags.Completed) && model.HasState(UIFlags.Valid))) {

                // Display a completion button
                if (model.SubmitAction != null) {

                    // A submit action supplies its own label; without one the generic done text is
                    // used.
                    next.Text = model.SubmitAction.Label;

                    // Rebind style if we are at a specialised action point
                    if (model.SubmitAction.Id == "affirmative") {
                        // This style comes from the application resources, not from resDir; only
                        // the "affirmative" id switches it.
                        next.Style = (Style)Xamarin.Forms.Application.Current.Resources["AffirmativeButtonStyle"];
                    }
                }
                else {
                    // The style is left as it is here, so an earlier affirmative style stays until
                    // the else branch resets it.
                    next.Text = LibStrings.common_form_done;
                }


            }
            else {

                next.Text = LibStrings.common_form_next;
                // This restores the default style after an earlier refresh switched to the
                // affirmative style.
                next.Style = (Style)Xamarin.Forms.Application.Current.Resources["ButtonStyle"];
            }

            // The button follows the validity of the current page only, not the whole form.
            next.IsEnabled = model.GetCurrentPage().HasState(UIFlags.Valid);
        }

        /// <summary>
        /// Called by model when page becomes valid for progression
        /// </summary>
        /// <param name="valid"></param>
        public override void PageValid(bool valid) {
            // This lets the model enable or disable next between full refreshes.
            next.IsEnabled = valid;
        }

        /// <summary>
        /// Shrink the scroll view while the keyboard is shown and let it fill the page again once hidden
        /// </summary>
        /// <param name="shown"></param>
        public override void OnKeyboardToggled(bool shown) {
            // Null until CreateViews has run, so a keyboard event before setup is ignored.
            if (scroll != null) {
                if (shown) {
                    // With Start the scroll view no longer expands to fill the free height while
                    // the keyboard is up.
                    scroll.VerticalOptions = LayoutOptions.Start;
                }
                else {
                    scroll.VerticalOptions = LayoutOptions.FillAndExpand;
                }
            }
        }
    }
}
