// Stand-in for Xamarin.Forms.Platform.Android (FormsAppCompatActivity, renderers, ExportRenderer, ToAndroid/ToPixels) with Forms.Init and Xamarin.Essentials.Platform.
using System;
using System.ComponentModel;
using AApplication = global::Android.App.Application;
using AActivity = global::Android.App.Activity;
using AContext = global::Android.Content.Context;
using ABundle = global::Android.OS.Bundle;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;
using APermission = global::Android.Content.PM.Permission;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Does nothing here; Xamarin.Forms' Forms.Init sets up the platform services that Forms
        /// pages need before any are created.
        /// </summary>
        public static void Init(AContext activity, ABundle bundle)
        {
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Keeps nothing here; Xamarin.Essentials' Platform.Init records the activity so its APIs
        /// can reach the current activity.
        /// </summary>
        public static void Init(AActivity activity, ABundle bundle)
        {
        }

        [Obsolete("Use Init(Activity, Bundle)")]
        public static void Init(AApplication application)
        {
        }

        /// <summary>
        /// Ignores its arguments here; in Xamarin.Essentials this call completes the permission
        /// requests that are waiting for the user's answer.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, APermission[] grantResults)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The activity hosting a Xamarin.Forms application: LoadApplication keeps it; the first OnStart runs its OnStart,
    /// OnPause its OnSleep and the OnResume after a pause its OnResume; the back key goes to the shown page first.
    /// </summary>
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        private Application application;
        private bool started;
        private bool sleeping;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        public override void OnBackPressed()
        {
            Page page = application?.MainPage;
            if (page != null && page.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            global::Xamarin.Forms.Application.Current = application;
            started = false;
            sleeping = false;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (application != null && started && !sleeping)
            {
                sleeping = true;
                application.SendSleep();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application != null && sleeping)
            {
                sleeping = false;
                application.SendResume();
            }
        }
    }

    /// <summary>Registers Target as the renderer of elements of type Handler (and of its subclasses without their own).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }

        public Type Target { get; }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>A renderer as AndroidHost sees it.</summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    /// <summary>
    /// A native view for a Forms element. SetElement sets Element, follows the element's PropertyChanged
    /// (OnElementPropertyChanged) and calls OnElementChanged with the old and new element.
    /// </summary>
    public class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(AContext context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public AViewGroup ViewGroup => this;

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public void SetElement(TElement element)
        {
            TElement old = Element;
            if (old == element)
                return;
            if (old != null)
                old.PropertyChanged -= ElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += ElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TElement)element);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnElementPropertyChanged(sender, e);
        }
    }

    /// <summary>A renderer with a native control: the base OnElementChanged makes it with CreateNativeControl.</summary>
    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(AContext context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                TNativeView control = CreateNativeControl();
                if (control != null)
                    SetNativeControl(control);
            }
        }

        protected virtual TNativeView CreateNativeControl()
        {
            return null;
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(AContext context) : base(context)
        {
        }
    }

    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(AContext context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(AContext context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(AContext context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        public PickerRenderer(AContext context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, global::Android.Widget.EditText>
    {
        public DatePickerRenderer(AContext context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public class TimePickerRenderer : ViewRenderer<TimePicker, global::Android.Widget.EditText>
    {
        public TimePickerRenderer(AContext context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public static class ContextExtensions
    {
        /// <summary>Density-independent units to pixels (DisplayMetrics.Density).</summary>
        public static float ToPixels(this AContext self, double dp)
        {
            return (float)(dp * self.Resources.DisplayMetrics.Density);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return global::Android.Graphics.Color.Argb((int)Math.Round(self.A * 255), (int)Math.Round(self.R * 255),
                (int)Math.Round(self.G * 255), (int)Math.Round(self.B * 255));
        }
    }
}
