/*
 * Draws annotations on a PDF page and stores their positions, stroke widths and font sizes as
 * fractions of the page's pixel size, so they redraw at any page size; pixel size is Width or
 * Height times FormsApp.ScreenDensity throughout. On Android, layout looks up the parent chain for
 * an enclosing ZoomView and the StackLayout directly beneath it. Touches are then mapped from
 * zoomed coordinates back to page coordinates and routed to the page under the finger. Painting
 * draws nothing unless the view model's ContentID matches this view's.
 */
namespace ChartBuilder.XForms.Views
{
    using System;
    using ChartBuilder.Core.Annotations;
    using ChartBuilder.XForms.Controls;
    using SkiaSharp;
    using SkiaSharp.Views.Forms;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class PdfAnnotationDrawingView : AnnotationDrawingView
    {
        private ZoomView __zoomView;
        private StackLayout __stackZoomChild;

        /// <summary>
        /// Set during layout and read by touch handling and the editor font size; the setter raises
        /// a change notice only when the reference differs.
        /// </summary>
        private ZoomView _zoomView
        {
            get => __zoomView;
            set
            {
                if (Equals(__zoomView, value))
                    return;

                __zoomView = value;

                OnPropertyChanged(nameof(_zoomView));
            }
        }

        private StackLayout _stackZoomChild
        {
            get => __stackZoomChild;
            set
            {
                if (Equals(__stackZoomChild, value))
                    return;

                __stackZoomChild = value;

                OnPropertyChanged(nameof(_stackZoomChild));
            }
        }

        /// <summary>
        /// Each pass keeps the current element as the stack candidate and then steps to its parent.
        /// The loop stops once a ZoomView is found, so _stackZoomChild ends as that zoom view's
        /// direct child when it is a StackLayout, or null otherwise. On other platforms both fields
        /// stay null and touches go to the base handler.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                Element element = this;
                while (element != null && _zoomView == null)
                {
                    _stackZoomChild = element as StackLayout;
                    element = element.Parent;
                    _zoomView = element as ZoomView;
                }
            }
        }

        protected override void CanvasViewPaintSurface(SKSurface surface, double startY = 0)
        {
            // With no view model, or one for other content, the surface is only cleared.
            if (AnnotationsViewModel == null || AnnotationsViewModel.ContentID != ContentID)
            {
                SKCanvas canvas = surface.Canvas;
                canvas.Clear();
                return;
            }

            base.CanvasViewPaintSurface(surface, startY);
        }

        protected override void OnCanvasViewTouch(object sender, SKTouchEventArgs e)
        {
            // With no zoom view, or when the zoom view already transforms input, the base handler
            // takes the touch unchanged.
            if (_zoomView == null ||
                _zoomView.ApplyTransformToTouchInput)
            {
                base.OnCanvasViewTouch(sender, e);
                return;
            }

            // Undoes translation and then scale. For example, X 300 with translation 100 and scale
            // 2 gives x 100 and dx -200, which is passed as an offset from the touch location.
            float x = (e.Location.X - _zoomView.AppliedTranslationX) / _zoomView.AppliedScale;
            float dx = x - e.Location.X;
            float y = (e.Location.Y - _zoomView.AppliedTranslationY) / _zoomView.AppliedScale;

            if (_stackZoomChild == null)
            {
                float dy = y - e.Location.Y;
                OnCanvasViewTouch(e, dx, dy);
                return;
            }

            // Child heights and spacing are summed in pixels, and the first child whose bottom
            // reaches y takes the touch with y made local to it. With 500 px pages and 10 px
            // spacing, y 700 skips the first page (offset becomes 510) and gives 190 on the
            // second. A touch below every child is dropped, and each child is cast to PdfPageView.
            double yOffset = 0;
            foreach (View child in _stackZoomChild.Children)
            {
                double viewHeight = child.Height * DeviceDisplay.MainDisplayInfo.Density;
                if (y <= yOffset + viewHeight)
                {
                    double relativeY = y - yOffset;
                    double dy = relativeY - e.Location.Y;
                    ((PdfPageView) child).AnnotationsView.OnCanvasViewTouch(e, dx, (float) dy);
                    break;
                }

                yOffset += viewHeight + _stackZoomChild.Spacing * DeviceDisplay.MainDisplayInfo.Density;
            }
        }

        /// <summary>
        /// Turns a pixel point into fractions of the page size, 0 to 1 inside the page.
        /// </summary>
        protected override (float X, float Y) TransformPoint(float x, float y)
        {
            x /= (float)(Width * FormsApp.ScreenDensity);
            y /= (float)(Height * FormsApp.ScreenDensity);

            return (x, y);
        }

        /// <summary>
        /// Inverse of TransformPoint for the stored text position.
        /// </summary>
        protected override (float X, float Y) GetTextAnnotationEditPoint(TextAnnotation textAnnotation, double yOffset)
        {
            double x = textAnnotation.Position.X * Width * FormsApp.ScreenDensity;
            double y = textAnnotation.Position.Y * Height * FormsApp.ScreenDensity;

            return ((float) x, (float) y);
        }

        protected override void TransformAnnotation(DrawingAnnotation annotation)
        {
            float originalWidth = (float)(Width * FormsApp.ScreenDensity);
            // This reduces to StrokeWidth / 1000, so a stroke of 5 is stored as 0.005 whatever the
            // page width.
            float newWidth = annotation.StrokeWidth * (originalWidth / 1000f) / originalWidth;
            annotation.StrokeWidth = newWidth;
        }

        protected override void DrawAnnotation(DrawingAnnotation annotation, SKCanvas canvas, double startY)
        {
            float width = (float)(Width * FormsApp.ScreenDensity);
            float height = (float)(Height * FormsApp.ScreenDensity);
            float baseWidth = (float)(Width * FormsApp.ScreenDensity);
            annotation.Draw(canvas, startY, width, height, baseWidth);
        }

        protected override double GetFontSizeForEditor()
        {
            // Scales TextSize to the page the same way as stored sizes, applies the zoom, and
            // returns to device-independent units. TextSize 20, Width 400 and density 2 give 800
            // px, then 16, then 8 at zoom 1.
            double originalWidth = Width * FormsApp.ScreenDensity;
            double newWidth = AnnotationsViewModel.TextSize * (originalWidth / 1000d);

            double zoomScale = _zoomView?.Scale ?? 1;

            return newWidth * zoomScale / FormsApp.ScreenDensity;
        }

        /// <summary>
        /// The density cancels, leaving fontSize / Width.
        /// </summary>
        protected override float TransformFontSize(float fontSize) =>
            fontSize * (float)FormsApp.ScreenDensity / (float)(Width * FormsApp.ScreenDensity);

        protected override void TransformTextAnnotation(TextAnnotation textAnnotation)
        {
            // Position becomes fractions of the page, and font size is divided by 1000 as for
            // strokes.
            double x = textAnnotation.Position.X / (Width * FormsApp.ScreenDensity);
            double y = textAnnotation.Position.Y / (Height * FormsApp.ScreenDensity);
            textAnnotation.Position = new Coordinate(x, y);

            float originalWidth = (float)(Width * FormsApp.ScreenDensity);
            float newWidth = textAnnotation.FontSize * (originalWidth / 1000f) / originalWidth;
            textAnnotation.FontSize = newWidth;
        }

        protected override bool TextAnnotationOverlaps(TextAnnotation textAnnotation, float x, float y, float scale, double startY)
        {
            // The hit test uses the path's bounding rectangle, not the glyph outlines.
            SKPath path = GetTextAnnotationPath(textAnnotation, startY);
            bool result = path.Bounds.Contains(x, y);
            path.Dispose();

            return result;
        }

        protected override void DrawTextAnnotation(TextAnnotation textAnnotation, SKCanvas canvas, double startY)
        {
            float width = (float)(Width * FormsApp.ScreenDensity);
            float height = (float)(Height * FormsApp.ScreenDensity);
            float baseWidth = (float)(Width * FormsApp.ScreenDensity);
            textAnnotation.Draw(canvas, startY, width, height, baseWidth);
        }

        protected override (float Width, float Height) GetTextAnnotationDimensions(TextAnnotation textAnnotation, float scale)
        {
            // Built at startY 0 and expressed as fractions of the transformed canvas, for use by
            // KeepTextAnnotationInBounds.
            SKPath path = GetTextAnnotationPath(textAnnotation, 0);
            float width = path.Bounds.Width / TransformedCanvasWidth;
            float height = path.Bounds.Height / TransformedCanvasHeight;
            path.Dispose();

            return (width, height);
        }

        protected override (double X, double Y) KeepTextAnnotationInBounds(double x, double y, double startY)
        {
            // The right edge stays within the page. The lower limit on y is the text height
            // because y is the baseline and the text extends above it.
            x = x.Clamp(0, 1 - SelectedTextAnnotationWidth);
            y = y.Clamp(SelectedTextAnnotationHeight, 1);

            return (x, y);
        }

        private SKPath GetTextAnnotationPath(TextAnnotation textAnnotation, double startY)
        {
            float width = (float)(Width * FormsApp.ScreenDensity);
            // The paint is sized from the page pixel width and disposed once the path exists. The
            // caller owns the returned path.
            SKPaint textPaint = textAnnotation.ToSKPaint(width);
            double x = textAnnotation.Position.X * Width * FormsApp.ScreenDensity;
            double y = textAnnotation.Position.Y * Height * FormsApp.ScreenDensity - startY;
            SKPath path = textPaint.GetTextPath(textAnnotation.Text, (float)x, (float)y);
            textPaint.Dispose();

            return path;
        }
    }
}
