/*
 * Scroll view renderer that ignores all touches while its CustomScrollView has IsScrollEnabled set
 * to false; a missing or non-custom element counts as enabled.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Droid.Controls;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;

namespace ChartBuilder.XForms.Droid.Controls
{
    public class CustomScrollViewRenderer : ScrollViewRenderer
    {
        private CustomScrollView _customScrollView { get; set; }

        public CustomScrollViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            // Stored before calling base, so touch overrides that run during base setup already
            // see the element.
            _customScrollView = e.NewElement as CustomScrollView;
            base.OnElementChanged(e);
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            // When scrolling is disabled, base is never called and false is returned, so the view
            // neither consumes nor intercepts the touch.
            return (_customScrollView?.IsScrollEnabled ?? true) && base.OnTouchEvent(ev);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return (_customScrollView?.IsScrollEnabled ?? true) && base.OnInterceptTouchEvent(ev);
        }
    }
}
