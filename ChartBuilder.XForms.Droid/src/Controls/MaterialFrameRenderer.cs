/*
 * Frame renderer that turns a MaterialFrame's shadow settings into the card elevation:
 * ShadowRadius when HasShadow is true, otherwise zero. It applies this when the element is
 * attached and again whenever either property changes.
 */
using Android.Content;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.FastRenderers;
using AColor = Android.Graphics.Color;

namespace ChartBuilder.XForms.Droid.Controls
{
    public class MaterialFrameRenderer : Xamarin.Forms.Platform.Android.FastRenderers.FrameRenderer
    {
        public MaterialFrameRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) { return; }

            UpdateShadow();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Frame.HasShadowProperty.PropertyName || e.PropertyName == MaterialFrame.ShadowRadiusProperty.PropertyName)
            {
                UpdateShadow();
            }
        }

        private void UpdateShadow()
        {
            var frame = (MaterialFrame)Element;

            // With HasShadow true and ShadowRadius 6, the elevation is 6; with HasShadow false it
            // is 0 whatever the radius.
            CardElevation = Element.HasShadow ? frame.ShadowRadius : 0f;
        }
    }
}
