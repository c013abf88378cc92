/*
 * Builds the chat compose row: a single-line entry and a send button laid out side by side, both
 * bound to a ChatListVM that arrives later through SetController. The entry binds its text to
 * NewMessage and its enabled state to CanType, the button's enabled state follows CanSend, and a
 * click calls SendMessage. An Editor subclass re-measures itself whenever its text changes.
 */
using System;
using PeldeVan.Fhir.Data;
using VelriRen;
using VelriRen.Log;
using VelriRen.XF;
using VelriRen.XF.Views;
using VelriRen.App;
using Xamarin.Forms;

namespace ZaldaTia.Chat
{
    public class MyEditor : Editor
    {
        public MyEditor()
        {
            // Invalidating the measure on each edit makes the layout recompute the editor's size
            // as lines are added or removed.
            TextChanged += OnTextChanged;
        }

        ~MyEditor()
        {
            TextChanged -= OnTextChanged;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
            => InvalidateMeasure();
    }

    public class ChatInputBar : ContentView
    {
		private Entry input;
		private Button sendButton;
        private ChatListVM chatCtrl;

        public ChatInputBar()
        {
			input = new DralavanEntry
			{
				Style = (Style) Xamarin.Forms.Application.Current.Resources["InputStyle"],
				Placeholder = HealthStrings.chat_send_placeholder,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Keyboard = Keyboard.Chat
			};
            input.SetBinding(Entry.TextProperty, "NewMessage");
            input.SetBinding(Entry.IsEnabledProperty, "CanType");

			sendButton = new Button
			{
				Style = (Style) Xamarin.Forms.Application.Current.Resources["CompactButtonStyle"],
                Text = HealthStrings.chat_send_button,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(LibStyles.Dims[11], 0)
			};
            // IsEnabledProperty is inherited from VisualElement, so this binding drives the
            // button's own enabled state.
            sendButton.SetBinding(Entry.IsEnabledProperty, "CanSend");
            sendButton.Clicked += Handle_Completed;

            StackLayout layout = new StackLayout();
            layout.Children.Add(input);
            layout.Children.Add(sendButton);
            layout.Orientation = StackOrientation.Horizontal;
            Content = layout;
        }

        public void SetController(ChatListVM vm)
        {
            chatCtrl = vm;
            // The bindings set in the constructor resolve only once this context is assigned;
            // before that call, a click would dereference a null chatCtrl.
            input.BindingContext = chatCtrl;
            sendButton.BindingContext = chatCtrl;
        }

        public void Handle_Completed(object sender, EventArgs e)
        {
            chatCtrl.SendMessage();
        }

        public void UnFocusEntry()
        {
            input?.Unfocus();
        }
    }
}
