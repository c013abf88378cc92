/*
 * Builds a login form: a username entry, a password entry and a login button stacked in a padded
 * layout. The form is created from the constructor through the overridable CreateContent.
 * SetLoginData fills the fields, and also the remember switch when one exists. The click handler
 * checks that both fields are filled in.
 */
using System;
using VelriRen.App;
using VelriRen.XF;
using Xamarin.Forms;

namespace VelriRen.Session
{
    public class LoginPage : DralavanPage 
    {
        protected SessionController sessionContr;
        
        protected Entry usernameEntry;
        protected Entry passwordEntry;
        protected Switch persist;
    
        public LoginPage(DralavanViewModel vm) : base(vm)
        {
            // CreateContent is virtual and called from this constructor, so an override runs
            // before any derived constructor body and can't rely on state set there.
            Content = CreateContent();
        }

        protected virtual View CreateContent()
        {
            // The InputStyle and ButtonStyle keys must exist in the application resources.
            usernameEntry = new Entry { Style = (Style) Application.Current.Resources["InputStyle"], Placeholder = LibStrings.session_login_username };
            passwordEntry = new Entry { Style = (Style) Application.Current.Resources["InputStyle"], Placeholder = LibStrings.session_login_password, IsPassword = true };
            
            Button logButton = new Button { Style = (Style) Application.Current.Resources["ButtonStyle"], Text = LibStrings.session_login_button };
            logButton.Clicked += OnLoginClicked;
            logButton.VerticalOptions = LayoutOptions.End;
            logButton.HorizontalOptions = LayoutOptions.Center;

            StackLayout loginForm = new StackLayout();
 
            loginForm.Children.Add(usernameEntry);
            loginForm.Children.Add(passwordEntry);
            loginForm.Children.Add(logButton);
            loginForm.Padding = LibStyles.Dims[10];

            return loginForm;
        }

        public override void SetViewModel(DralavanViewModel vm)
        {
            // Not used 
        }

        public void SetLoginData(String user, String pass, bool remember)
        {
            usernameEntry.Text = user;
            passwordEntry.Text = pass;

            // The switch is optional; without one, the remember flag is ignored.
            if (persist != null) persist.IsToggled = remember;
        }

        public void OnLoginClicked(System.Object sender, EventArgs e)
        {
            String user = usernameEntry.Text;
            String pass = passwordEntry.Text;

            // Both fields must be non-null and non-empty, though whitespace alone passes.
            if (user != null && !user.Equals("") && pass != null && !pass.Equals(""))
            {
                if (persist != null) // In-case UI hasn't supplied a toggle for only "saving" when requested
                {
                    bool prem = persist.IsToggled;
                }
            }
        }

        public virtual void OnDemoClicked(System.Object sender, EventArgs e)
        {
        }

        public void OnSettingsClicked(System.Object sender, EventArgs e)
        {
        }
    }
}
