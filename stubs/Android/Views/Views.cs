// Stand-in for Android.Views and Android.Widget views (Android.Webkit is in Webkit/WebView.cs): a plain view tree with touch and layout listeners (no drawing).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4
    }

    [Flags]
    public enum GravityFlags
    {
        Right = 5
    }

    /// <summary>A touch at a point of a view; AndroidHost.Touch makes them.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float x;
        private readonly float y;

        internal MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions Action { get; }

        public float GetX() => x;

        public float GetY() => y;
    }

    public class View : Java.Lang.Object
    {
        private IOnTouchListener touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Content.Res.Resources Resources => Context?.Resources ?? AndroidHost.Resources;

        public int Id { get; set; }

        public Drawable Background { get; set; }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public void SetBackground(Drawable background)
        {
            Background = background;
        }

        public void SetOnTouchListener(IOnTouchListener listener)
        {
            touchListener = listener;
        }

        /// <summary>Hands the touch to the listener set with SetOnTouchListener; false when there is none.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Only the listener is asked here; Android's View falls back to its own OnTouchEvent
            // when there is no listener or it returns false.
            return touchListener != null && touchListener.OnTouch(this, e);
        }

        public virtual View FindViewById(int id)
        {
            return Id == id ? this : null;
        }

        internal virtual void DispatchLayoutTree()
        {
            ViewTreeObserver.DispatchOnGlobalLayout();
        }

        /// <summary>Nothing is drawn without a screen; the host never calls it.</summary>
        public virtual void Draw(Canvas canvas)
        {
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    /// <summary>
    /// Touches are not passed down to children here, since DispatchTouchEvent is View's, while
    /// Android's ViewGroup routes each one to the child under the point.
    /// </summary>
    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public void AddView(View child)
        {
            // No parent is tracked: a child added twice or already in another group is simply
            // added again, where Android throws IllegalStateException.
            children.Add(child);
        }

        public override View FindViewById(int id)
        {
            if (Id == id)
                return this;
            foreach (View c in children)
            {
                View found = c.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal override void DispatchLayoutTree()
        {
            base.DispatchLayoutTree();
            foreach (View c in children.ToArray())
                c.DispatchLayoutTree();
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    /// <summary>Listeners for layout passes; AndroidHost.KeyboardShown runs them on the shown activity.</summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> layoutListeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            if (!layoutListeners.Contains(listener))
                layoutListeners.Add(listener);
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            layoutListeners.Remove(listener);
        }

        public void DispatchOnGlobalLayout()
        {
            foreach (IOnGlobalLayoutListener l in layoutListeners.ToArray())
                l.OnGlobalLayout();
        }

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    /// <summary>An activity's window: a decor view holding the content view (Android.Resource.Id.Content).</summary>
    public sealed class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            var decor = new ViewGroup(context);
            decor.AddView(new ViewGroup(context) { Id = Resource.Id.Content });
            DecorView = decor;
        }

        public View DecorView { get; }
    }
}

namespace Android.Views.InputMethods
{
    /// <summary>The soft keyboard: accepting text while AndroidHost.KeyboardShown is true.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager()
        {
        }

        public bool IsAcceptingText => AndroidHost.KeyboardShown;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>A short message; Show hands it to the host (AndroidHost.Toasts, ToastShown, the log).</summary>
    public sealed class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The context and duration are ignored here; on Android the duration picks how long
            // the toast stays on screen.
            return new Toast(text);
        }

        public void Show()
        {
            AndroidHost.ShowToast(text);
        }
    }

    /// <summary>The native text field behind the Entry/Editor/picker renderers.</summary>
    public class EditText : View
    {
        public EditText(Context context) : base(context)
        {
        }

        public int MaxLines { get; private set; } = int.MaxValue;

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }
    }
}
