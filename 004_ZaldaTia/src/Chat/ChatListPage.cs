/*
 * Shows the chat conversation: a heading, a message list and the compose bar, all driven by a
 * ChatListVM whose Messages collection feeds the list. The list is rotated 180 degrees and every
 * cell turns its content back by the same angle. Items therefore read upright, while the first
 * item of Messages sits at the bottom and the list fills upward. Rows use the cell classes defined
 * here: a base cell styled ChatOtherStyle, a ChatMeStyle cell with a read/sent line, a ChatMeStyle
 * cell showing the sender's display name, and a status row. Taps and appearances are forwarded to
 * the view model with their indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldeVan.Fhir.Data;
using VelriRen;
using VelriRen.Log;
using VelriRen.XF;
using VelriRen.XF.Views;
using VelriRen.App;
using Xamarin.Forms;

namespace ZaldaTia.Chat
{
    public class ChatListPage : TopBarPage, IDataView<IList<FhirCommunication>>
    {
        /// <summary>
        /// Cells rotate by this same value to undo the list's rotation, which restores upright
        /// content only because 180 plus 180 is a full turn.
        /// </summary>
        internal static readonly double LIST_ROTATION = 180.0;
        public const string STYLE_CHAT_ME = "ChatMeStyle";
        public const string STYLE_CHAT_OTHER = "ChatOtherStyle";

        private ChatListVM chatModel;

		private ListView listView;
        private ChatInputBar input;

        public ChatListPage(DralavanViewModel vm) :
            base(vm)
        {
			Label label = new Label
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources["Heading3Style"],
				Text = HealthStrings.chat_list_short,
				Margin = new Thickness(LibStyles.Dims[15], LibStyles.Dims[11], LibStyles.Dims[15], 0)
			};
            AddChildView(label);

            // RowHeight -1 together with HasUnevenRows lets each row size to its own content,
            // since messages differ in length.
            listView = new ListView
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                RowHeight = -1,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new MessageViewTemplateSelector()
            };
            // Turns the list upside down, so index 0 of Messages is drawn at the bottom, next to
            // the input bar.
            listView.Rotation = LIST_ROTATION;

            listView.ItemTapped += OnItemTapped;
            listView.ItemAppearing += OnItemAppearing;
            AddChildView(listView);

            input = new ChatInputBar()
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11] + LibStyles.Dims[30])
            };
            AddChildView(input);
            // Called last because SetViewModel uses listView and input, which must already exist.
            SetViewModel(vm);
        }

        public override void SetViewModel(DralavanViewModel vm)
        {
            base.SetViewModel(vm);
            // Throws InvalidCastException for any view model that is not a ChatListVM; the list
            // and the input bar then share this one model.
            chatModel = (ChatListVM) vm;
            listView.ItemsSource = chatModel.Messages;
            input.SetController(chatModel);
        }

        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // ItemIndex is the position in Messages, not on screen, so in the flipped list index 0
            // is the bottom row.
            chatModel.OnItemClicked((FhirCommunication) e.Item, e.ItemIndex);
        }

        public void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Forwards only the index; scrolling up in the flipped list reveals higher indexes.
            chatModel.OnItemAppearing(e.ItemIndex);
        }

        public void OnViewData(IList<FhirCommunication> comMessages)
        {
        }

        public void OnViewStatus(int status, bool active)
        {
        }
    }

    /// <summary>
    /// Message cell that by default uses ChatOtherStyle and a fixed chat_msg_other caption.
    /// Subclasses run this constructor, then build their own labels and layout, replacing View and
    /// the protected label fields. senderLabel and statusLabel stay null here, so binding skips
    /// them unless a subclass creates them.
    /// </summary>
    public class MessageViewCell : ViewCell
    {
        protected Label sentLabel, text, senderLabel, statusLabel;
        /// <summary>
        /// The standard .NET full date with short time pattern, applied after converting to local
        /// time.
        /// </summary>
        private static readonly string DATETIME_FORMAT = "f";

        public MessageViewCell()
        {
            sentLabel = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["MicroTextStyle"],
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            Frame textFrame = new Frame
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["ChatOtherStyle"],
                Padding = new Thickness(LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11])
            };
            // Chooses LightTextColor when the styled background's luminosity is under 0.5: a
            // background at 0.3 gets light text, one at 0.8 gets dark text.
            Color textColor = textFrame.BackgroundColor.Luminosity < 0.5 ? (Color) Xamarin.Forms.Application.Current.Resources["LightTextColor"] : (Color) Xamarin.Forms.Application.Current.Resources["DarkTextColor"];
            Label sendLabel = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["MicroLabelStyle"],
                Text = HealthStrings.chat_msg_other,
                TextColor = textColor
            };
            text = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["BodyTextStyle"],
                TextColor = textColor
            };
            StackLayout contLayout = new StackLayout();
            contLayout.Children.Add(sendLabel);
            contLayout.Children.Add(text);
            contLayout.Orientation = StackOrientation.Vertical;
            textFrame.Content = contLayout;

            StackLayout stackLayout = new StackLayout();
            stackLayout.Children.Add(sentLabel);
            stackLayout.Children.Add(textFrame);
            stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.Margin = new Thickness(LibStyles.Dims[14], LibStyles.Dims[11], LibStyles.Dims[12], LibStyles.Dims[11]);
            // Undoes the list's rotation so the cell reads upright.
            stackLayout.Rotation = ChatListPage.LIST_ROTATION;
            View = stackLayout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null context leaves the labels as they were.
            if (BindingContext != null)
            {
                FhirCommunication commEvent = (FhirCommunication)BindingContext;
                // sent must have a value and payload at least one entry, or this throws; only the
                // first payload's string is shown.
                sentLabel.Text = commEvent.sent.Value.ToLocalTime().ToString(DATETIME_FORMAT);
                if (senderLabel != null)
                {
                    senderLabel.Text = commEvent.sender.display;
                }
                text.FormattedText = CreateFormattedText(commEvent.payload[0].contentString);
                if (statusLabel != null)
                {
                    // Any received time shows the read text; without one, the sent text is shown.
                    if (commEvent.received.HasValue)
                    {
                        statusLabel.Text = HealthStrings.chat_msg_read;
                    }
                    else
                    {
                        statusLabel.Text = HealthStrings.chat_msg_sent;
                    }
                }
            }
        }

        protected FormattedString CreateFormattedText(string text)
        {
            FormattedString formattedString = new FormattedString();
            int loops = 0;
            string remainingString = "";
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"https?:\/\/(www\.)?[-a-zA-Z0-9@:%._\+~#=]{1,256}\.[a-zA-Z0-9()]{1,6}\b([-a-zA-Z0-9()@:%_\+.~#?&//=]*)");
            System.Text.RegularExpressions.Match match = regex.Match(text);
            while (match.Success)
            {
                string[] splitString;
                if (loops == 0)
                {
                    // A limit of 2 cuts only at the first occurrence of the matched URL, so
                    // everything after it, including later URLs, stays together in the second
                    // part.
                    splitString = text.Split(new string[] { match.Value }, 2, StringSplitOptions.None);
                }
                else
                {
                    // Later rounds split remainingString, the text after the previous URL, so the
                    // first part is the text between two URLs.
                    splitString = remainingString.Split(new string[] { match.Value }, 2, StringSplitOptions.None);
                }
                // Empty leading parts are skipped, as when a URL starts the message or two URLs
                // touch.
                if (splitString[0].Length > 0)
                {
                    formattedString.Spans.Add(new Span
                    {
                        Text = splitString[0]
                    });
                }
                Span span = new Span
                {
                    Text = HealthStrings.chat_msg_link,
                    TextColor = (Color) Xamarin.Forms.Application.Current.Resources["LinkColor"],
                    TextDecorations = TextDecorations.Underline
                };
                span.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new LinkCommand(match.Value)
                });
                formattedString.Spans.Add(span);
                // Skip(1) leaves at most one element, so this is the tail after the URL, or empty
                // when the URL ends the string.
                remainingString = String.Join("", splitString.Skip(1));
                loops++;
                match = match.NextMatch();
            }
            // No match means the whole text, even an empty one, becomes one plain span; a URL at
            // the very end leaves remainingString empty, and nothing more is added.
            if (loops == 0)
            {
                formattedString.Spans.Add(new Span
                {
                    Text = text
                });
            }
            else if (remainingString.Length > 0)
            {
                formattedString.Spans.Add(new Span
                {
                    Text = remainingString
                });
            }
            return formattedString;
        }
    }

    /// <summary>
    /// Cell using ChatMeStyle and the chat_msg_me caption, with a status label under the bubble
    /// that the base binding fills with the read or sent text. It builds a complete new layout
    /// after the base constructor and replaces View. Its margins mirror the base cell: Dims[12] on
    /// the left and Dims[14] on the right.
    /// </summary>
    public class MyMessageViewCell : MessageViewCell
    {
        public MyMessageViewCell() :
            base()
        {
            sentLabel = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["MicroTextStyle"],
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

			Frame textFrame = new Frame
			{
				Style = (Style) Xamarin.Forms.Application.Current.Resources["ChatMeStyle"],
				Padding = new Thickness(LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11])
			};
            Color textColor = textFrame.BackgroundColor.Luminosity < 0.5 ? (Color) Xamarin.Forms.Application.Current.Resources["LightTextColor"] : (Color)Xamarin.Forms.Application.Current.Resources["DarkTextColor"];
            Label sendLabel = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["MicroLabelStyle"],
                Text = HealthStrings.chat_msg_me,
                TextColor = textColor
            };
            text = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["BodyTextStyle"],
                TextColor = textColor
            };
            StackLayout contLayout = new StackLayout();
            contLayout.Children.Add(sendLabel);
            contLayout.Children.Add(text);
            contLayout.Orientation = StackOrientation.Vertical;
            textFrame.Content = contLayout;

            // Creating statusLabel is what turns on the read/sent line in OnBindingContextChanged.
            statusLabel = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["MicroLabelStyle"],
                HorizontalOptions = LayoutOptions.End
            };

            StackLayout stackLayout = new StackLayout();
            stackLayout.Children.Add(sentLabel);
            stackLayout.Children.Add(textFrame);
            stackLayout.Children.Add(statusLabel);
            stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.Margin = new Thickness(LibStyles.Dims[12], LibStyles.Dims[11], LibStyles.Dims[14], LibStyles.Dims[11]);
            stackLayout.Rotation = ChatListPage.LIST_ROTATION;
            View = stackLayout;
        }    
    }

    /// <summary>
    /// Same layout as MyMessageViewCell, except that the caption in the bubble is senderLabel,
    /// filled from the bound message's sender.display instead of a fixed string.
    /// </summary>
    public class BehalfMessageViewCell : MessageViewCell
    {
        public BehalfMessageViewCell() :
            base()
        {
            sentLabel = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["MicroTextStyle"],
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            Frame textFrame = new Frame
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["ChatMeStyle"],
                Padding = new Thickness(LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11])
            };
            Color textColor = textFrame.BackgroundColor.Luminosity < 0.5 ? (Color) Xamarin.Forms.Application.Current.Resources["LightTextColor"] : (Color)Xamarin.Forms.Application.Current.Resources["DarkTextColor"];
            // Assigning senderLabel makes OnBindingContextChanged set it, so the bound message's
            // sender must not be null.
            senderLabel = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["MicroLabelStyle"],
                TextColor = textColor
            };
            text = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["BodyTextStyle"],
                TextColor = textColor
            };
            StackLayout contLayout = new StackLayout();
            contLayout.Children.Add(senderLabel);
            contLayout.Children.Add(text);
            contLayout.Orientation = StackOrientation.Vertical;
            textFrame.Content = contLayout;

            statusLabel = new Label
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["MicroLabelStyle"],
                HorizontalOptions = LayoutOptions.End
            };

            StackLayout stackLayout = new StackLayout();
            stackLayout.Children.Add(sentLabel);
            stackLayout.Children.Add(textFrame);
            stackLayout.Children.Add(statusLabel);
            stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.Margin = new Thickness(LibStyles.Dims[12], LibStyles.Dims[11], LibStyles.Dims[14], LibStyles.Dims[11]);
            stackLayout.Rotation = ChatListPage.LIST_ROTATION;
            View = stackLayout;
        }
    }

    /// <summary>
    /// Row that shows the first payload string of its bound item, centred above the fixed
    /// chat_list_older text, inside a frame styled ClickableFieldStyle; taps reach the page's
    /// OnItemTapped like any other row.
    /// </summary>
    public class StatusViewCell : ViewCell
    {
        private Label label;

		public StatusViewCell()
		{
            label = new Label
            {
                Style = (Style) Xamarin.Forms.Application.Current.Resources["SmallTextStyle"],
				HorizontalOptions = LayoutOptions.Center
			};
			Label label2 = new Label
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources["SmallLabelStyle"],
                Text = HealthStrings.chat_list_older,
				HorizontalOptions = LayoutOptions.Center
			};
			StackLayout stackLayout = new StackLayout();
			stackLayout.Children.Add(label);
			stackLayout.Children.Add(label2);
			stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
			stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
			Frame frame = new Frame
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources["ClickableFieldStyle"],
                Content = stackLayout,
				Margin = new Thickness(LibStyles.Dims[14], LibStyles.Dims[11], LibStyles.Dims[14], LibStyles.Dims[11]),
				Padding = new Thickness(LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11], LibStyles.Dims[11])
			};
            // Turned back like the message cells so the text is upright in the flipped list.
            frame.Rotation = ChatListPage.LIST_ROTATION;
			View = frame;
		}

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                FhirCommunication commEvent = (FhirCommunication)BindingContext;
                // The bound item must have at least one payload entry, or this throws.
                label.Text = commEvent.payload[0].contentString;
            }
        }
    }
}
