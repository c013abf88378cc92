/*
 * Launcher activity that shows the splash theme and forwards to MainActivity. It starts
 * MainActivity each time it resumes. Because NoHistory is set, the splash screen is not kept on
 * the back stack once MainActivity appears.
 */
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;

using Xamarin.Essentials;

using VelriRen.Droid;

using Android.Util;
using AndroidX.AppCompat.App;

namespace Responder.Droid
{
    [Activity(Theme = "@style/Dralavan.Splash", MainLauncher = true, NoHistory = true, Exported = true)]
    public class SplashActivity: AppCompatActivity
    {
        static readonly string TAG = "TCResp";

        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
            Log.Debug(TAG, "SplashActivity.OnCreate");
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The launch runs as a separate task started from OnResume rather than inline.
            Task startupWork = new Task(() =>
            {
                LaunchMain();
            });
            startupWork.Start();
        }

        private async void LaunchMain()
        {
            // Uses the application context to build the intent that opens MainActivity.
            StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
        }

    }
}
