using Xamarin.Forms;

namespace Responder
{
    /// <summary>
    /// The resource half of App (App.xaml): the app's colour palette. LibStyles and AppStyles add the styles.
    /// </summary>
    public partial class App
    {
        /// <summary>The log level the app starts with (Logger.INFO).</summary>
        public const int LOG_BASE_LEVEL = VelriRen.Log.Logger.INFO;

        /// <summary>
        /// Only the colour palette is added here. OnStart later adds the styles that use these
        /// keys.
        /// </summary>
        private void InitializeComponent()
        {
            Resources.Add("BackgroundColor", Color.FromHex("#F5F7F6"));
            Resources.Add("PriTextColor", Color.FromHex("#0B2A1F"));
            Resources.Add("SecTextColor", Color.FromHex("#4A5C55"));
            Resources.Add("LightTextColor", Color.White);
            Resources.Add("GreenDark", Color.FromHex("#023620"));
            Resources.Add("WidgetColor", Color.FromHex("#0B7A4B"));
        }
    }
}
