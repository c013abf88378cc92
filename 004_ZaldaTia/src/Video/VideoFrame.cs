/*
 * A clickable card with an icon, a title and a status line. The status text comes from a
 * MeetingState view model. SetViewModel stores the model, hooks the click once and refreshes the
 * text.
 */
using VelriRen.App;
using VelriRen.XF.Views;
using VelriRen;
using Xamarin.Forms;

namespace ZaldaTia.Video
{
    using XF = Xamarin.Forms;

    public class VideoFrame : ClickableFrame, IViewGUI
    {
        public string ViewId => null;

        private MeetingState viewModel;

        private Label title;

        private Label status;
        
        public VideoFrame() : base () {
            Image icon = new XF.Image {
                Source = "ic_message_video.png",
            };
            
            this.title = new XF.Label {
                Text = HealthStrings.video_video_title,
                FontSize = LibStyles.Dims[1],
                Margin = new Thickness(LibStyles.Dims[12],0,0,0),
            };

            StackLayout nameText = new XF.StackLayout {
                Children = {icon, title},
                Orientation = XF.StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            this.status = new XF.Label {
                FontSize = LibStyles.Dims[FontSizes.MEDIUM],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            StackLayout stack = new XF.StackLayout {
                Children = {nameText, status},
            };
            Content = stack;
        }

        public void SetViewModel(DralavanViewModel vm) {
            // The click handler is added only for the first model. It reads the field when a click
            // comes, so a later model gets clicks without a duplicate handler.
            bool firstModel = this.viewModel == null;
            this.viewModel = (MeetingState) vm;
            if (firstModel) base.OnClick += delegate (ClickableFrame sender) {viewModel.Clicked();};
            this.Refresh();
        }

        public void Refresh() {
            // Throws NullReferenceException if called before SetViewModel.
            this.status.Text = viewModel.StateString;
        }
    }
}
