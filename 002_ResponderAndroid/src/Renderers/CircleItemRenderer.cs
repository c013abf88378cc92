/*
 * Turns Android touch events on the native view group into press and release calls on a
 * CircleItemView. OnElementChanged stores the element and makes this renderer the touch listener.
 * OnTouch records the down position and calls OnPressed, then on Up measures how far the finger
 * moved and passes OnReleased a cancel flag. The element's IsEnabled and IsPressed properties
 * decide whether each call is made.
 */
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Widget;
using Android.Content;
using Android.Graphics.Drawables;
using VelriRen.XF.Views;
using VelriRen;
using Android.Views;
using Android.App;

[assembly: Xamarin.Forms.Platform.Android.ExportRenderer(typeof(VelriRen.XF.Views.CircleItemView), typeof(Droid.Renderers.CircleItemRenderer))]

namespace Droid.Renderers
{
    public class CircleItemRenderer : ViewRenderer, Android.Views.View.IOnTouchListener
    {
        /// <summary>
        /// Per-axis movement limit in view pixels. For example, down at (50,50) and up at (170,60)
        /// gives dx 120, which is over 100, so the release is reported as cancelled.
        /// </summary>
        readonly static float DELTA_MOVE = 100f;
        private CircleItemView owner = null;
        private float x;
        private float y;

        public CircleItemRenderer(Context c) : base(c) { }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);
            // NewElement is null when the renderer is detached, and then OnTouch returns false.
            owner =(CircleItemView) e.NewElement;
            if(ViewGroup != null)
            {
                this.ViewGroup.SetOnTouchListener(this);
            }
        }

        public bool OnTouch(Android.Views.View v, MotionEvent e)
        {
            if (owner == null)
            {
                return false;
            }

            if(e.Action == MotionEventActions.Down)
            {
                if (owner.IsEnabled && !owner.IsPressed)
                {
                    x = e.GetX();
                    y = e.GetY();
                    owner.OnPressed();
                }
                // Returning true even when no press starts claims the gesture, so Android keeps
                // sending the matching Up to this listener.
                return true;
            }
            if (e.Action == MotionEventActions.Up)
            {
                if (owner.IsPressed)
                {
                    float dx = e.GetX() - x;
                    float dy = e.GetY() - y;

                    bool cancel = (dx > DELTA_MOVE || dx < -DELTA_MOVE || dy > DELTA_MOVE || dy < -DELTA_MOVE);
                    owner.OnReleased(cancel);
                    
                }
                return true;
            }
            if(e.Action == MotionEventActions.Cancel || e.Action == MotionEventActions.Outside)
            {
                if (owner.IsPressed)
                {
                    owner.OnReleased(true);
                    
                }
            }
            
            return false;
        }
    }
}
