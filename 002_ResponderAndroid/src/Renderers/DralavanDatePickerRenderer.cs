/*
 * Styles the native date picker of a DralavanDatePicker with a rounded border drawable and, when
 * the element names an image, a scaled icon layered at the right. OnElementChanged builds the
 * background through CreateBgLayers and keeps the layers array. OnElementPropertyChanged reuses
 * that array when border colour or focus changes, swapping only the border so the icon stays.
 * CreateBorder picks the stroke colour from focus state and scales every size by screen density.
 */
using Android.Content;
using VelriRen.XF.Views;
using VelriRen;
using Android.Graphics.Drawables;
using Android.Graphics;
using AndroidX.Core.Content;
using Android.Provider;
using Android.Content.Res;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Platform.Android.ExportRenderer(typeof(VelriRen.XF.Views.DralavanDatePicker), typeof(Droid.Renderers.DralavanDatePickerRenderer))]

namespace Droid.Renderers
{
    public class DralavanDatePickerRenderer : Xamarin.Forms.Platform.Android.DatePickerRenderer
    {
        /// <summary>
        /// Holds the border at index 0 and the icon at index 1. It stays null when the element has
        /// no image, which tells property updates to set a plain border.
        /// </summary>
        Drawable[] layers = null;

        public DralavanDatePickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                CreateBgLayers((DralavanDatePicker)e.NewElement);
            }
        }

        private void CreateBgLayers(DralavanDatePicker tp)
        {
            GradientDrawable border = CreateBorder(tp);
            if (!string.IsNullOrEmpty(tp.Image))
            {
                // Looks the image up by name among the app's drawable resources. The result is
                // cast to BitmapDrawable so its bitmap can be rescaled.
                int imageResourceId = this.Resources.GetIdentifier(tp.Image, "drawable", Context.PackageName);
                Bitmap source =((BitmapDrawable) ContextCompat.GetDrawable(Context, imageResourceId)).Bitmap;
                // Width and height both come from LibStyles.Dims[19], truncated to int, and the
                // scaled copy is filtered.
                int imsize = (int)LibStyles.Dims[19];
                BitmapDrawable image = new BitmapDrawable(this.Resources, Bitmap.CreateScaledBitmap(source, imsize, imsize, true));
                image.Gravity = Android.Views.GravityFlags.Right;

                layers = new Drawable[] { border, image };
                LayerDrawable whole = new LayerDrawable(layers);
                whole.SetLayerInset(0, 0, 0, 0, 0);
                Control.Background = whole;
            }
            else
            {
                Control.Background = border;
            }
        }

        private GradientDrawable CreateBorder(DralavanDatePicker tp)
        {
            float density = this.Resources.DisplayMetrics.Density;
            GradientDrawable border = new GradientDrawable();
            border.SetShape(ShapeType.Rectangle);
            border.SetCornerRadius(tp.CornerRadius * density);
            if (tp.IsFocused)
            {
                // The stroke is one density unit truncated to whole pixels, so density 2.75 gives
                // 2 px.
                border.SetStroke((int)density, tp.FocusColor.ToAndroid());
            }
            else
            {
                border.SetStroke((int)density, tp.BorderColor.ToAndroid());
            }
            // GradientDrawable padding can only be set from API 29. At density 2 the padding is 16
            // px horizontally and 20 px vertically.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
            {
                border.SetPadding((int)(8 * density), (int)(10 * density), (int)(8 * density), (int)(10 * density));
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
            if (e.PropertyName == DralavanEditor.BorderColorProperty.PropertyName || e.PropertyName == DralavanDatePicker.IsFocusedProperty.PropertyName)
            {
                DralavanDatePicker tp = (DralavanDatePicker)Element;

                if(layers != null)
                {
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
