/*
 * Replaces the native editor's background with a rounded, density-scaled border built from the
 * DralavanEditor's corner radius and border colour, and caps the editor at five lines.
 * OnElementChanged applies the border once both a native control and an element exist.
 * OnElementPropertyChanged rebuilds the border whenever the border colour changes.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using VelriRen.XF.Views;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Platform.Android.ExportRenderer(typeof(VelriRen.XF.Views.DralavanEditor), typeof(Droid.Renderers.DralavanEditorRenderer))]

namespace Droid.Renderers
{
    public class DralavanEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// Padding in device-independent units, multiplied by screen density and applied only on
        /// API 29 and later.
        /// </summary>
        private const int PADDING_X = 10;
        private const int PADDING_Y = 12;

        public DralavanEditorRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.SetMaxLines(5);

                if (e.NewElement != null)
                {
                    UpdateBorders();
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control == null || Element == null)
            {
                return;
            }

            //if changed border param, update gfx

            if (e.PropertyName == DralavanEditor.BorderColorProperty.PropertyName)
            {
                UpdateBorders();
            }
        }

        private void UpdateBorders()
        {
            DralavanEditor te = (DralavanEditor)Element;

            float density = this.Resources.DisplayMetrics.Density;
            GradientDrawable border = new GradientDrawable();
            border.SetShape(ShapeType.Rectangle);
            border.SetCornerRadius(te.CornerRadius * density);
            // Stroke width is the density truncated to int, so density 1.5 gives a 1 px line.
            border.SetStroke((int)density, te.BorderColor.ToAndroid());
            if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
            {
                border.SetPadding((int)(PADDING_X * density), (int)(PADDING_Y * density), (int)(PADDING_X * density), (int)(PADDING_Y * density));
            }

            // A new drawable replaces the old background each time, so no earlier border state is
            // carried over.
            Control.SetBackground(border);
        }


    }
}
