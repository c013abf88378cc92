/*
 * Tells the page manager whether the soft keyboard is up, rechecked on every global layout pass of
 * the view tree it is registered on; the InputMethodManager's IsAcceptingText decides.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using VelriRen.XF;
using Java.Lang;
using Android.Views;

namespace VelriRen.Droid
{
    public class KeyboardListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private Activity activity;
        private InputMethodManager inputManager;
        private PageManager pageManager;

        public KeyboardListener(Activity act, PageManager pm)
            : base()
        {
            activity = act;
            inputManager = (InputMethodManager) act.GetSystemService(Context.InputMethodService);
            pageManager = pm;
        }

        public void OnGlobalLayout()
        {
            // Need to check this on action or will crash
            if (inputManager.Handle == IntPtr.Zero)
            {
                // A zero Handle means the cached manager's Java peer has been released, so a fresh
                // one is fetched before it is used.
                inputManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            }
            // Layout passes are frequent, so the page manager can receive the same shown or hidden
            // call many times in a row.
            if (inputManager.IsAcceptingText)
            {
                pageManager.OnKeyboardShown();
            }
            else
            {
                pageManager.OnKeyboardHidden();
            }
        }
    }
}
