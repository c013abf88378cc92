/*
 * Gives a ClickableFrame press and release behaviour and a redrawn rounded border on Android.
 * OnElementChanged stores the element and registers this renderer as touch listener before the
 * base frame renderer runs. OnTouch follows a down, up and cancel path, reading enabled and
 * pressed state from the element's flag set and allowing 200 px of movement. Draw lets the frame
 * renderer paint first, then strokes the border itself when its colour is not fully transparent.
 */
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Widget;
using Android.Content;
using Android.Graphics.Drawables;
using VelriRen.XF.Views;
using StateFlags = VelriRen.XF.Views.ClickableFrame.Flags;
using VelriRen;
using Android.Views;
using Android.App;

[assembly: Xamarin.Forms.Platform.Android.ExportRenderer(typeof(VelriRen.XF.Views.ClickableFrame), typeof(Droid.Renderers.ClickableFrameRenderer))]

namespace Droid.Renderers
{
    public class ClickableFrameRenderer : FrameRenderer, Android.Views.View.IOnTouchListener
    {
        /// <summary>
        /// Per-axis movement limit in view pixels: an Up more than 200 px from the Down point on
        /// either axis reports a cancelled release.
        /// </summary>
        readonly static float DELTA_MOVE = 200f;
        private ClickableFrame owner = null;
        private float x;
        private float y;

        public ClickableFrameRenderer(Context c) : base(c) { }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            if(Element == null || owner == null)
            {
                return;
            }
           
            if (Element.BorderColor.A > 0)
            {
                // only overdraw border if needed! (standard draws)
                using (Paint paint = new Paint() {AntiAlias = true })
                using (Path path = new Path())
                using (Path.Direction direction = Path.Direction.Cw)
                using (Paint.Style style = Paint.Style.Stroke)
                {
                    // Half the stroke width in pixels. It insets the rectangle so the stroke,
                    // which is centred on the path, stays inside the canvas. With density 2.5 and
                    // BorderWidth 2, the stroke is 5 px and the inset is 2.5 px.
                    var borderHalfWidth = Context.Resources.DisplayMetrics.Density * owner.BorderWidth / 2;
                    using (RectF rect = new RectF(borderHalfWidth, borderHalfWidth, canvas.Width - borderHalfWidth, canvas.Height - borderHalfWidth))
                    {

                        // CornerRadius is in device-independent units and is converted to pixels
                        // through the application context.
                        var cornerRadius = Android.App.Application.Context.ToPixels(Element.CornerRadius);
                        path.AddRoundRect(rect, cornerRadius, cornerRadius, direction);

                        paint.StrokeWidth = Context.Resources.DisplayMetrics.Density * owner.BorderWidth;
                        paint.SetStyle(style);
                        paint.Color = Element.BorderColor.ToAndroid();

                        canvas.DrawPath(path, paint);
                    }
                }
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            owner = (ClickableFrame)e.NewElement;
            if(ViewGroup != null)
            {
                this.ViewGroup.SetOnTouchListener(this);
            }
            base.OnElementChanged(e);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
        }

        public bool OnTouch(Android.Views.View v, MotionEvent e)
        {
            if (owner == null)
            {
                return false;
            }

            if (e.Action == MotionEventActions.Down)
            {
                // Down is claimed with true even when the frame is disabled or already pressed, so
                // the later Up still arrives here. The pressed flag then decides whether
                // OnReleased runs.
                if (owner.StateFlags.HasFlag(StateFlags.ENABLED) && !owner.StateFlags.HasFlag(StateFlags.IS_PRESSED))
                {
                    x = e.GetX();
                    y = e.GetY();
                    owner.OnPressed();
                }
                return true;
            }
            if (e.Action == MotionEventActions.Up)
            {
                if (owner.StateFlags.HasFlag(StateFlags.IS_PRESSED))
                {
                    float dx = e.GetX() - x;
                    float dy = e.GetY() - y;

                    bool cancel = (dx > DELTA_MOVE || dx < -DELTA_MOVE || dy > DELTA_MOVE || dy < -DELTA_MOVE);
                    owner.OnReleased(cancel);

                }
                return true;
            }
            // A cancelled or outside gesture releases an active press as cancelled, whatever the
            // movement, and falls through to return false.
            if (e.Action == MotionEventActions.Cancel || e.Action == MotionEventActions.Outside)
            {
                if (owner.StateFlags.HasFlag(StateFlags.IS_PRESSED))
                {
                    owner.OnReleased(true);

                }
            }

            return false;
        }
    }
}
