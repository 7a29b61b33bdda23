/*
 * Draws and edits annotations on one partial section of a measured chart, adapting the base
 * annotation view to the chart's font scale. The bound section supplies a start Y offset, which
 * painting, drawing and text touches divide by the font scale before handing it to the base class.
 * Touch points and canvas size are divided by screen density times chart scale times font scale.
 * Each touch also sends a message carrying the section ID and its negated top-of-section flag.
 */
using System;
using ChartBuilder.Core;
using ChartBuilder.Core.Annotations;
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Utility;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace ChartBuilder.XForms.Views
{
    public class SectionAnnotationDrawingView : AnnotationDrawingView
    {
        /// <summary>
        /// Read once in the constructor from the font size setting at that moment, so later setting
        /// changes do not update it.
        /// </summary>
        private float _chartFontScale { get; }
        private float _startYValue;
        private float _startY
        {
            get => _startYValue;
            set
            {
                if (_startYValue == value) return;
                _startYValue = value;
                OnPropertyChanged(nameof(_startY));
            }
        }

        public SectionAnnotationDrawingView() => _chartFontScale = Constants.ChartFontScales[FormsApp.ChartCustomizations.ChartFontSize];

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other binding context keeps the previous start Y.
            if (BindingContext is FormsPartialMeasuredSection section)
                _startY = section.StartY;
        }

        protected override void CanvasViewPaintSurface(SKSurface surface, double startY)
        {
            int additionnalDPI = 0;

            // Any font size other than Standard adds 10 to the DPI passed to canvas scaling.
            if (FormsApp.ChartCustomizations.ChartFontSize != ChartFontSize.Standard)
                additionnalDPI = 10;

            surface.ApplyCanvasScale(_chartFontScale, additionnalDPI);
            // The startY argument is ignored: a section starting at 300 with font scale 1.5 paints
            // from 200.
            startY = _startY / _chartFontScale;
            base.CanvasViewPaintSurface(surface, startY);
        }

        protected override void OnCanvasViewTouch(object sender, SKTouchEventArgs e)
        {
            base.OnCanvasViewTouch(sender, e);

            if (BindingContext is FormsPartialMeasuredSection section)
                App.Messenger.Send(new DrawOnCorrespondingPartialSectionMessage(section.ID, !section.IsTopOfSection));
        }

        protected override void HandleTextToolTouch(SKTouchEventArgs args, double startY, float scale, float translationX, float translationY)
        {
            startY = _startY / _chartFontScale;
            // The incoming scale is replaced as well, so the text tool uses the same combined
            // scale as TransformPoint.
            scale = (float)FormsApp.ScreenDensity * FormsApp.ChartCustomizations.ChartScale * _chartFontScale;
            base.HandleTextToolTouch(args, startY, scale, translationX, translationY);
        }

        protected override (float X, float Y) TransformPoint(float x, float y)
        {
            float scale = (float)FormsApp.ScreenDensity * FormsApp.ChartCustomizations.ChartScale * _chartFontScale;

            // With density 2, chart scale 1 and font scale 1.5 the divisor is 3, so a touch at
            // (90, 60) becomes (30, 20).
            x /= scale;
            y /= scale;

            return (x, y);
        }

        protected override (float Width, float Height) TransformCanvasSize(SKSize canvasSize)
        {
            float scale = (float)(_chartFontScale * FormsApp.ChartCustomizations.ChartScale * FormsApp.ScreenDensity);
            float width = canvasSize.Width / scale;
            float height = canvasSize.Height / scale;

            return (width, height);
        }

        protected override (double X, double Y) KeepTextAnnotationInBounds(double x, double y, double startY)
        {
            // x runs from 0 to width minus the annotation width, and y from annotation height plus
            // startY to canvas height plus startY.
            x = MathExtensions.Clamp(x, 0d, TransformedCanvasWidth - SelectedTextAnnotationWidth);
            y = MathExtensions.Clamp(y, SelectedTextAnnotationHeight + startY, TransformedCanvasHeight + startY);

            return (x, y);
        }

        protected override void TransformTextAnnotation(TextAnnotation textAnnotation)
        {
            // Density is removed first, then the raw section start Y is added, and only then is
            // the sum divided by chart scale times font scale.
            float scale = FormsApp.ChartCustomizations.ChartScale * _chartFontScale;
            double x = textAnnotation.Position.X / FormsApp.ScreenDensity;
            double y = textAnnotation.Position.Y / FormsApp.ScreenDensity;
            y += _startY;

            x /= scale;
            y /= scale;

            textAnnotation.Position = new Coordinate(x, y);
        }

        /// <summary>
        /// Chart scale is passed for all three scale arguments; font scale is not passed here.
        /// </summary>
        protected override void DrawAnnotation(DrawingAnnotation annotation, SKCanvas canvas, double startY) => annotation.Draw(canvas, startY, FormsApp.ChartCustomizations.ChartScale, FormsApp.ChartCustomizations.ChartScale, FormsApp.ChartCustomizations.ChartScale);

        protected override void DrawTextAnnotation(TextAnnotation textAnnotation, SKCanvas canvas, double startY) => textAnnotation.Draw(canvas, startY, FormsApp.ChartCustomizations.ChartScale, FormsApp.ChartCustomizations.ChartScale, FormsApp.ChartCustomizations.ChartScale);

        protected override void Draw(SKTouchEventArgs args, double startY, float translationX, float translationY)
        {
            startY = _startY / _chartFontScale;
            base.Draw(args, startY, translationX, translationY);
        }
    }
}
