/*
 * Builds a list cell shown while a transaction is pending. It holds a centered title above a
 * spinning activity indicator, inside a disabled framed field. The frame takes the same rotation
 * as the chat list rows.
 */
using VelriRen;
using Xamarin.Forms;

namespace ZaldaTia.Chat {
	public class TransViewCell : ViewCell {

		public TransViewCell() {

			Label busyTitle = new Label{
				Style = (Style)Application.Current.Resources["SmallTextStyle"],
				Text = HealthStrings.chat_list_transaction,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center
			};

			// The indicator starts running at construction, so it spins whenever the cell is
			// shown, and it is colored with the PriTextColor resource.
			ActivityIndicator transIndicator = new ActivityIndicator {
				IsRunning = true,
				Color = (Color)Application.Current.Resources["PriTextColor"],
				HorizontalOptions = LayoutOptions.Center
			};

			StackLayout transContent = new StackLayout{
				Children = {
					busyTitle,
					transIndicator
				},
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			Frame transFrame = new Frame{
				Style = (Style)Application.Current.Resources["ClickableFieldStyle"],
				IsEnabled = false,
				Padding = new Thickness(LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11]),
				Margin = new Thickness(LibStyles.Dims[14], LibStyles.Dims[11], LibStyles.Dims[14], LibStyles.Dims[11]),
				Content = transContent,
				Rotation = ChatListPage.LIST_ROTATION
			};

			View = transFrame;

		}

	}
}
