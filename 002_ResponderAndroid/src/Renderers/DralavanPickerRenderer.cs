/*
 * Builds the background of a DralavanPicker's native control: a rounded border drawable and, if
 * the element names an image, a scaled icon set to the right in a layer drawable. The layers array
 * created on attach is kept so OnElementPropertyChanged can replace only the border when border
 * colour or focus changes, leaving the icon in place. CreateBorder takes the stroke colour from
 * focus state and scales radius, stroke and padding by density.
 */
using Android.Content;
using VelriRen.XF.Views;
using VelriRen;
using Android.Graphics.Drawables;
using Android.Graphics;
using AndroidX.Core.Content;
using Android.Provider;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Platform.Android.ExportRenderer(typeof(VelriRen.XF.Views.DralavanPicker), typeof(Droid.Renderers.DralavanPickerRenderer))]

namespace Droid.Renderers
{
    class DralavanPickerRenderer : Xamarin.Forms.Platform.Android.PickerRenderer
    {
        /// <summary>
        /// Border padding in device-independent units, scaled by density and applied only from API
        /// 29. At density 2 this gives 16 px by 20 px.
        /// </summary>
        public const int PADDING_X = 8;
        public const int PADDING_Y = 10;

        /// <summary>
        /// Holds the border then the icon. It remains null for pickers without an image, so
        /// property updates fall back to setting the border alone.
        /// </summary>
        Drawable[] layers = null;

        public DralavanPickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                CreateBgLayers((DralavanPicker)e.NewElement);
            }
        }

        private void CreateBgLayers(DralavanPicker tp)
        {

            GradientDrawable border = CreateBorder(tp);
            if (!string.IsNullOrEmpty(tp.Image))
            {
                int imageResourceId = this.Resources.GetIdentifier(tp.Image, "drawable", Context.PackageName);
                // The resource must resolve to a bitmap drawable, because the cast reads its
                // Bitmap to make a square scaled copy sized by LibStyles.Dims[19].
                Bitmap source = ((BitmapDrawable)ContextCompat.GetDrawable(Context, imageResourceId)).Bitmap;
                int imsize = (int)LibStyles.Dims[19];
                BitmapDrawable image = new BitmapDrawable(this.Resources, Bitmap.CreateScaledBitmap(source, imsize, imsize, true));
                image.Gravity = Android.Views.GravityFlags.Right;

                layers = new Drawable[] { border, image };
                LayerDrawable whole = new LayerDrawable(layers);
                // Layer 0, the border, gets zero insets so it fills the whole control under the
                // icon.
                whole.SetLayerInset(0, 0, 0, 0, 0);
                Control.Background = whole;
            }
            else
            {
                Control.Background = border;
            }
        }

        private GradientDrawable CreateBorder(DralavanPicker tp)
        {
            float density = this.Resources.DisplayMetrics.Density;
            GradientDrawable border = new GradientDrawable();
            border.SetShape(ShapeType.Rectangle);
            border.SetCornerRadius(tp.CornerRadius * density);
            if(tp.IsFocused)
            {
                border.SetStroke((int)density, tp.FocusColor.ToAndroid());
            }
            else
            {
                border.SetStroke((int)density, tp.BorderColor.ToAndroid());
            }
            if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
            {
                border.SetPadding((int)(PADDING_X * density), (int)(PADDING_Y * density), (int)(PADDING_X * density), (int)(PADDING_Y * density));
            }
            return border;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control == null || Element == null)
            {
                return;
            }

            //if changed border param or focused, update gfx
            if (e.PropertyName == DralavanEditor.BorderColorProperty.PropertyName || e.PropertyName == DralavanPicker.IsFocusedProperty.PropertyName)
            {
                DralavanPicker tp = (DralavanPicker)Element;

                if(layers != null)
                {
                    // A fresh LayerDrawable is built around the updated array and assigned, so the
                    // control picks up the new border.
                    layers[0] = CreateBorder(tp);
                    LayerDrawable whole = new LayerDrawable(layers);
                    whole.SetLayerInset(0, 0, 0, 0, 0);
                    Control.Background = whole;
                }
                else
                {
                    Control.Background = CreateBorder(tp);
                }
            }
        }
    }
}
