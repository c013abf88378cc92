// Stand-in for Xamarin.Essentials Launcher and PhoneDialer: requests handed to the host (Xamarin.Forms.FormsHost.OpenUri).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            FormsHost.OpenUri(uri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        /// <summary>Hands "tel:" + number to the host; an empty number throws ArgumentNullException.</summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            FormsHost.OpenUri("tel:" + number);
        }
    }
}
