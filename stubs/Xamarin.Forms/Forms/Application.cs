// Stand-in for Xamarin.Forms Application: the app object the host starts, with its main page and resources (no drawing).
namespace Xamarin.Forms
{
    /// <summary>The host (the Android activity stand-in) calls SendStart, SendSleep and SendResume.</summary>
    public class Application : Element
    {
        private Page mainPage;
        private ResourceDictionary resources;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        /// <summary>The shown page: setting it makes the old one disappear and the new one appear.</summary>
        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (mainPage == value)
                    return;
                Page old = mainPage;
                old?.SendDisappearing();
                Release(old);
                mainPage = value;
                Adopt(value);
                value?.SendAppearing();
            }
        }

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set => resources = value;
        }

        /// <summary>Host: the app starts.</summary>
        public void SendStart()
        {
            OnStart();
        }

        /// <summary>Host: the app goes to the background.</summary>
        public void SendSleep()
        {
            OnSleep();
        }

        /// <summary>Host: the app comes back from the background.</summary>
        public void SendResume()
        {
            OnResume();
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }
    }
}
