/*
 * Defines two list cells that show a centered message inside a framed field, one for a chat list
 * error and one for an authorization notice. Both frames take the rotation that ChatListPage uses
 * for its list, and they share the same style, padding and margins.
 */
using VelriRen;
using Xamarin.Forms;

namespace ZaldaTia.Chat {
	public class ErrorViewCell : ViewCell {

		public ErrorViewCell() {

			Label errorTitle = new Label{
				Style = (Style)Application.Current.Resources["SmallLabelStyle"],
				Text = HealthStrings.chat_list_error,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center
			};

			Frame errorFrame = new Frame{
				Style = (Style)Application.Current.Resources["ClickableFieldStyle"],
				Padding = new Thickness(LibStyles.Dims[11], LibStyles.Dims[12]),
				Margin = new Thickness(LibStyles.Dims[14], LibStyles.Dims[11], LibStyles.Dims[14], LibStyles.Dims[11]),
				Content = errorTitle,
				Rotation = ChatListPage.LIST_ROTATION
			};

			// Only the error cell switches its frame to the "Red" visual state defined by the
			// frame's style; the auth cell keeps the default look.
			VisualStateManager.GoToState(errorFrame, "Red");

			View = errorFrame;

		}

	}


	public class AuthViewCell : ViewCell {

		public AuthViewCell() {

			Label errorTitle = new Label {
				Style = (Style)Application.Current.Resources["SmallLabelStyle"],
				Text = HealthStrings.chat_list_auth,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center
			};

			Frame errorFrame = new Frame {
				Style = (Style)Application.Current.Resources["ClickableFieldStyle"],
				Padding = new Thickness(LibStyles.Dims[11], LibStyles.Dims[12]),
				Margin = new Thickness(LibStyles.Dims[14], LibStyles.Dims[11], LibStyles.Dims[14], LibStyles.Dims[11]),
				Content = errorTitle,
				Rotation = ChatListPage.LIST_ROTATION
			};

			View = errorFrame;

		}

	}


}
