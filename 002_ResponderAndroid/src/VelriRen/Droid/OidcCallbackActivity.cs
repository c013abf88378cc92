using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using AndroidX.Browser.CustomTabs;
using AndroidX.Core.Content;
using Xamarin.Forms;
using VelriRen.App;
using VelriRen.Log;
using VelriRen.Data;

namespace VelriRen.Droid
{
	/// <summary>
	/// Exported with the browsable view filter so the browser can hand the redirect URL with this
	/// scheme back to the app.
	/// </summary>
	[Activity(Label = "OidcCallbackActivity", Exported = true)]
	[IntentFilter(new[] { Intent.ActionView },
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
		DataScheme = "no.dralavan.app.tellucare")]
    public class OidcCallbackActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // If no callback is subscribed, the redirect URL is dropped.
            base.OnCreate(savedInstanceState);

            // Save the code or whatever you need here in a place you can access from your main code
            BrowserService.Callbacks?.Invoke(Intent.DataString);

            // Finish this activity so it's removed from the app stack - this will then resume your main activity
            Finish();

            // Start a new instance of the main activity - so we dont have two instances running
            StartActivity(typeof(Responder.Droid.MainActivity));
        }
    }
}
