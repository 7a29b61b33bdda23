// Stand-in for SkiaSharp.Views.Forms: SKCanvasView paints on a real SkiaSharp raster surface of its size in pixels whenever it is sized or invalidated; touches come in through SendTouch.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        /// <summary>
        /// The view's size in pixels: its size in units times the screen's scaling factor.
        /// </summary>
        public SKSize CanvasSize => Width > 0 && Height > 0
            ? new SKSize((float)Math.Round(Width * Device.Info.ScalingFactor), (float)Math.Round(Height * Device.Info.ScalingFactor))
            : SKSize.Empty;

        /// <summary>
        /// Paints now: a new surface of CanvasSize is handed to PaintSurface and dropped after it.
        /// </summary>
        public void InvalidateSurface()
        {
            var size = CanvasSize;
            if (size.Width < 1 || size.Height < 1)
                return;

            var info = new SKImageInfo((int)size.Width, (int)size.Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
        }

        /// <summary>
        /// A touch from the host (the platform's touch handler in the real view); raised only when EnableTouchEvents is set.
        /// </summary>
        public void SendTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
                OnTouch(e);
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected virtual void OnTouch(SKTouchEventArgs e)
        {
            Touch?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Pressed,
        Moved,
        Released,
        Cancelled
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
        {
            Id = id;
            ActionType = type;
            Location = location;
            InContact = inContact;
        }

        public long Id { get; }
        public SKTouchAction ActionType { get; }
        /// <summary>In pixels of the canvas.</summary>
        public SKPoint Location { get; }
        public bool InContact { get; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// An image source holding a SkiaSharp bitmap; an Image's renderer would draw it.
    /// </summary>
    public class SKBitmapImageSource : ImageSource
    {
        public static readonly BindableProperty BitmapProperty =
            BindableProperty.Create(nameof(Bitmap), typeof(SKBitmap), typeof(SKBitmapImageSource));

        public SKBitmap Bitmap
        {
            get => (SKBitmap)GetValue(BitmapProperty);
            set => SetValue(BitmapProperty, value);
        }

        public override bool IsEmpty => Bitmap == null;

        public static implicit operator SKBitmapImageSource(SKBitmap bitmap) => new SKBitmapImageSource { Bitmap = bitmap };
    }

    public static class Extensions
    {
        /// <summary>
        /// Color.Default, which has no components, gives SKColor.Empty.
        /// </summary>
        public static SKColor ToSKColor(this Color color)
        {
            if (color == Color.Default)
                return SKColor.Empty;
            return new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));
        }

        static byte ToByte(double component) => (byte)Math.Round(component * 255);
    }
}
