// Stand-in for Xamarin.Essentials MainThread: work for the host's main loop (Xamarin.Forms.FormsHost).
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>Runs at once on the main thread, else queues for the host's main loop.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (FormsHost.IsMainThread)
                action();
            else
                FormsHost.Post(action);
        }
    }
}
