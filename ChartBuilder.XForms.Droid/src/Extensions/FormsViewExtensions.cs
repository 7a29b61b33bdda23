/*
 * Produces a laid-out Android view for a Forms view, creating and attaching a renderer with the
 * application context when the view has none.
 */
using Android.App;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ChartBuilder.XForms.Droid.Extensions
{
    public static class FormsViewExtensions
    {
        public static Android.Views.View ToNativeView(this Xamarin.Forms.View view, Rectangle size)
        {
            var renderer = Platform.GetRenderer(view);

            if (renderer == null)
            {
                renderer = Platform.CreateRendererWithContext(view, Android.App.Application.Context);
                Platform.SetRenderer(view, renderer);
            }

            renderer.Tracker.UpdateLayout();
            renderer.UpdateLayout();
            var nativeView = renderer.View;
            // Sizes are cast to int, which drops fractions: 200.7 by 100 becomes 200 by 100. The
            // native layout below then uses WidthRequest and HeightRequest, not size.
            nativeView.LayoutParameters = new ViewGroup.LayoutParams((int)size.Width, (int)size.Height);
            view.Layout(size);
            nativeView.Layout(0, 0, (int)view.WidthRequest, (int)view.HeightRequest);

            return nativeView;
        }
    }
}
