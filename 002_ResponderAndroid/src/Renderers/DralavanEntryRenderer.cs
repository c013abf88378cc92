/*
 * Replaces the native entry's background with a rounded border built from the DralavanEntry's
 * corner radius, border colour and ThickBorder setting. The border is applied when an element is
 * attached and rebuilt from scratch whenever the border colour changes. Every size is scaled by
 * screen density.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using VelriRen.XF.Views;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Platform.Android.ExportRenderer(typeof(VelriRen.XF.Views.DralavanEntry), typeof(Droid.Renderers.DralavanEntryRenderer))]

namespace Droid.Renderers
{
    public class DralavanEntryRenderer : EntryRenderer
    {
        private const int PADDING_X = 10;
        private const int PADDING_Y = 12;

        public DralavanEntryRenderer(Context c) : base(c) { }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            // Without both a native control and an element there is nothing to style, for example
            // while the renderer is being detached.
            if (this.Control == null || e.NewElement == null)
            {
                return;
            }

            UpdateBorders();

        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control == null)
            {
                return;
            }

            //if changed border param, update gfx

            if (e.PropertyName == DralavanEntry.BorderColorProperty.PropertyName)
            {
                UpdateBorders();
            }
        }

        private void UpdateBorders()
        {
            DralavanEntry te = (DralavanEntry)Element;

            
           
            float density = this.Resources.DisplayMetrics.Density;
            GradientDrawable border = new GradientDrawable();
            border.SetShape(ShapeType.Rectangle);
            border.SetCornerRadius(te.CornerRadius * density);
            // ThickBorder doubles the stroke before truncating: at density 2.75 a thin border is 2
            // px and a thick one is 5 px.
            if(!te.ThickBorder)
            {
                border.SetStroke((int)density, te.BorderColor.ToAndroid());
            }
            else
            {
                border.SetStroke((int)(density*2), te.BorderColor.ToAndroid());
            }
            // Drawable padding is applied only from API 29. At density 2 it is 20 px sideways and
            // 24 px vertically.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
            {
                border.SetPadding((int)(PADDING_X * density), (int)(PADDING_Y * density), (int)(PADDING_X * density), (int)(PADDING_Y * density));
            }


            Control.SetBackground(border);
        }
    }
}
