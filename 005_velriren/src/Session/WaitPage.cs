/*
 * Xamarin.Forms page shown while a session process runs. It lays out an activity indicator, a
 * status label, an exit button and a diagnostics button in a RelativeLayout. Refresh sets their
 * visibility, text and style from the current ProcessState's status bits. Both buttons start
 * hidden. The exit button closes the view model with false, and the diagnostics button calls the
 * view model's OnDiagButton.
 */
using Xamarin.Forms;

using VelriRen.App;
using VelriRen.Util;
using VelriRen.XF;

namespace VelriRen.Session
{
    public class WaitPage : DralavanPage
    {
        protected ProcessVM processVM;

        protected ActivityIndicator actInd;
        protected Label statusMes;
        protected Button exitButton;
        protected Button diagButton;


        /// <summary>
        /// vm must be a ProcessVM, or the cast throws. processVM is set before CreateContent, which
        /// wires button handlers to it.
        /// </summary>
        public WaitPage(DralavanViewModel vm) : base(vm)
        {
            processVM = (ProcessVM)vm;
            Content = CreateContent();
        }


        protected virtual View CreateContent()
        {
            // The named resources must be in the application dictionary, or the lookups throw.
            BackgroundColor = (Color)Application.Current.Resources["BackgroundColor"];
            RelativeLayout page = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Centered using its requested width: x = (parent width − Dims[16]) / 2, with the top
            // at half the parent height. For example, a width of 400 and Dims[16] of 200 give x =
            // 100.
            page.Children.Add(exitButton = new Button {
                Style = (Style)Application.Current.Resources["NegativeButtonStyle"],
                Text = LibStrings.common_button_cancel,
                WidthRequest = LibStyles.Dims[16],
                IsVisible = false },
                Constraint.RelativeToParent((parent) => { return (parent.Width - LibStyles.Dims[16]) * 0.5; }),
                Constraint.RelativeToParent((parent) => { return parent.Height * 0.5; }));
            exitButton.Clicked += (sender, args) => { ViewModel.Close(false); };

            // Spans the full width at x 0. Its top is 3 × Dims[2] + Dims[14] above the exit
            // button, so it moves with that button.
            page.Children.Add(statusMes = new Label {
                Style = (Style)Application.Current.Resources["Heading3Style"],
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(LibStyles.Dims[15], 0)},
                Constraint.Constant(0),
                Constraint.RelativeToView(exitButton, (parent, sibling) => { return
                    sibling.Y - 3 * LibStyles.Dims[2] - LibStyles.Dims[14]; }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }));

            // Positioned from the indicator's requested width and height, so its placement depends
            // on the style setting them. It sits Dims[14] above the label.
            page.Children.Add(actInd = new ActivityIndicator {
                    Style= (Style)Application.Current.Resources["ActIndStyle"],
                    HorizontalOptions = LayoutOptions.Center},
                Constraint.RelativeToParent((parent) => { return (parent.Width - actInd.WidthRequest) * 0.5; }),
                Constraint.RelativeToView(statusMes, (parent, sibling) => { return
            sibling.Y - actInd.HeightRequest - LibStyles.Dims[14]; }));

            // Anchored to the bottom: y = parent height − Dims[17] − Dims[15].
            page.Children.Add(diagButton = new Button
            {
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                Text = LibStrings.app_diag_send,
                WidthRequest = LibStyles.Dims[16],
                IsVisible = false
            },
                Constraint.RelativeToParent((parent) => { return 
                    (parent.Width - LibStyles.Dims[16]) * 0.5; }),
                Constraint.RelativeToParent((parent) => { return parent.Height
                - LibStyles.Dims[17] - LibStyles.Dims[15]; }));
            diagButton.Clicked += (sender, args) => { processVM.OnDiagButton(); };

            return page;
        }


        /// <summary>
        /// processVM is updated before the base call so it matches the new view model when the base
        /// refreshes.
        /// </summary>
        public override void SetViewModel(DralavanViewModel vm)
        {
            processVM = (ProcessVM)vm;
            base.SetViewModel(vm);
        }


        /// <summary>
        /// With VISIBLE set, the process is still shown as running: the indicator spins only while
        /// BUSY, and the exit button appears as a negative cancel only if the state can be
        /// cancelled. Otherwise the indicator is hidden and the exit button is always shown as a
        /// normal button labelled OK or with CloseLabel.
        /// </summary>
        public override void Refresh()
        {
            if (processVM == null || processVM.State == null)
                return;

            statusMes.Text = processVM.State.StatusText;
            int sf = processVM.State.Status;

            if ((sf & ProcessState.VISIBLE) != 0)
            {
                actInd.IsVisible = true;
                actInd.IsRunning = ((sf & ProcessState.BUSY) != 0);

                if (processVM.State.CanCancel())
                {
                    exitButton.Style = (Style)Application.Current.Resources["NegativeButtonStyle"];
                    if (processVM.State.CloseLabel == null)
                        exitButton.Text = LibStrings.common_button_cancel;
                    else
                        exitButton.Text = processVM.State.CloseLabel;
                    exitButton.IsVisible = true;
                }
                else
                {
                    exitButton.IsVisible = false;
                }
            }
            else
            {
                actInd.IsVisible = false;
                exitButton.Style = (Style)Application.Current.Resources["ButtonStyle"];
                if (processVM.State.CloseLabel != null)
                    exitButton.Text = processVM.State.CloseLabel;
                else
                    exitButton.Text = LibStrings.common_button_ok;
                exitButton.IsVisible = true;
            }

            // Visibility follows the view model's HasDiagnostics on every refresh.
            if(diagButton != null)
                diagButton.IsVisible = processVM.HasDiagnostics;
        }
    }
}
