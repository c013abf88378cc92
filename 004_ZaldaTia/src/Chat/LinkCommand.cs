/*
 * Opens a URL with Launcher after the user confirms a dialog that shows it. Without a main page
 * there is no dialog, and the link opens at once. The command is always executable and never
 * raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;
using VelriRen;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaldaTia.Chat
{
    /// <summary>
    /// Opens a link of a chat message in the browser, after asking the user.
    /// </summary>
    public class LinkCommand : ICommand
    {
        private readonly string url;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public LinkCommand(string url)
        {
            this.url = url;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            Page page = Xamarin.Forms.Application.Current?.MainPage;
            if (page == null || await page.DisplayAlert(HealthStrings.chat_url_heading, HealthStrings.chat_url_prompt + "\n" + url,
                LibStrings.common_button_ok, LibStrings.common_button_cancel))
            {
                // Reached only when there is no page or OK was chosen; Cancel does nothing.
                await Launcher.OpenAsync(url);
            }
        }
    }
}
