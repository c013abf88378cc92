// Stand-in for Xamarin.Forms Application: the app object the host starts (no drawing).
namespace Xamarin.Forms
{
    public class Application
    {
        public static Application Current { get; set; }

        public Application()
        {
            Current = this;
        }
    }
}
