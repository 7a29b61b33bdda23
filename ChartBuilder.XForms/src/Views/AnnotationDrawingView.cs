/*
 * Draws the annotations whose SectionID and ContentID match this view on a Skia canvas, and turns
 * touches into new freehand strokes or text annotations. Touches go through OnCanvasViewTouch. For
 * drawing tools, Draw keeps each unfinished stroke in _tempAnnotations, keyed by touch id, until
 * release passes it to the view model. For the text tool, a press on empty space shows a hidden
 * Entry overlay, a tap on existing text opens it for editing, and holding past the drag timer lets
 * the user move it. The text is committed when the Entry loses focus. Virtual hooks such as
 * TransformPoint and KeepTextAnnotationInBounds return their input unchanged here, so subclasses
 * can map between screen and annotation coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using ChartBuilder.Core.Annotations;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChartBuilder.XForms.ViewModels;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AnnotationDrawingView : LogicTriggerContentView
    {
        /// <summary>
        /// Supplies the annotation list, the current tool, colour, stroke and text sizes, and the
        /// undo and add operations. Painting draws nothing while it is null.
        /// </summary>
        public static readonly BindableProperty AnnotationsViewModelProperty =
            BindableProperty.Create(
                nameof(AnnotationsViewModel),
                typeof(IAnnotationsViewModel),
                typeof(AnnotationDrawingView));

        public IAnnotationsViewModel AnnotationsViewModel
        {
            get => (IAnnotationsViewModel) GetValue(AnnotationsViewModelProperty);
            set
            {
                // Skips SetValue and the extra notification when the value is unchanged. Bindings
                // write through SetValue and never run this setter.
                if (Equals(AnnotationsViewModel, value)) return;
                SetValue(AnnotationsViewModelProperty, value);
                OnPropertyChanged(nameof(AnnotationsViewModel));
            }
        }

        /// <summary>
        /// Section filter: painting and text hit-testing compare it with each annotation's
        /// SectionID, and new annotations are created with it.
        /// </summary>
        public static readonly BindableProperty AnnotationIDProperty =
            BindableProperty.Create(
                nameof(AnnotationID),
                typeof(int),
                typeof(AnnotationDrawingView));

        public int AnnotationID
        {
            get => (int) GetValue(AnnotationIDProperty);
            set
            {
                if (AnnotationID == value) return;
                SetValue(AnnotationIDProperty, value);
                OnPropertyChanged(nameof(AnnotationID));
            }
        }

        /// <summary>
        /// Second filter, compared with each annotation's ContentID. An annotation is drawn only
        /// when both IDs match.
        /// </summary>
        public static readonly BindableProperty ContentIDProperty =
            BindableProperty.Create(
                nameof(ContentID),
                typeof(int),
                typeof(AnnotationDrawingView));

        public int ContentID
        {
            get => (int) GetValue(ContentIDProperty);
            set
            {
                if (ContentID == value) return;
                SetValue(ContentIDProperty, value);
                OnPropertyChanged(nameof(ContentID));
            }
        }

        /// <summary>
        /// Keyed by the touch id, so each finger builds its own stroke. Release or cancel removes
        /// the entry.
        /// </summary>
        private readonly Dictionary<long, DrawingAnnotation> _tempAnnotations = new Dictionary<long, DrawingAnnotation>();

        /// <summary>
        /// One-shot timer. If a press on text lasts 100 ms before release, the handler marks the
        /// gesture as a drag. Without a SynchronizingObject, Elapsed runs on a thread-pool thread.
        /// </summary>
        private Timer _dragTimer { get; } = new Timer(100) {AutoReset = false};

        private TextAnnotation _selectedTextAnnotationField;
        private bool _isDraggingField;
        private (float X, float Y) _transformedTextAnnotationTouchPointField;
        private bool _addedMoveUndoField;
        private TextAnnotation _textAnnotationBeingUpdatedField;
        private float _selectedTextAnnotationWidthField;
        private float _selectedTextAnnotationHeightField;
        private float _transformedCanvasWidthField;
        private float _transformedCanvasHeightField;

        /// <summary>
        /// Text annotation hit by the current press, or null when the press missed all text.
        /// Release and cancel reset it.
        /// </summary>
        private TextAnnotation _selectedTextAnnotation
        {
            get => _selectedTextAnnotationField;
            set
            {
                if (Equals(_selectedTextAnnotationField, value)) return;
                _selectedTextAnnotationField = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Set only by the drag timer and cleared on each press. Release uses it to tell a tap
        /// (edit) from a drag (move).
        /// </summary>
        private bool _isDragging
        {
            get => _isDraggingField;
            set
            {
                if (_isDraggingField == value) return;
                _isDraggingField = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Last touch point in transformed coordinates. Each move measures its delta from this
        /// point and then replaces it, so movement builds up step by step.
        /// </summary>
        private (float X, float Y) _transformedTextAnnotationTouchPoint
        {
            get => _transformedTextAnnotationTouchPointField;
            set
            {
                if (EqualityComparer<(float X, float Y)>.Default.Equals(_transformedTextAnnotationTouchPointField,
                    value)) return;
                _transformedTextAnnotationTouchPointField = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Limits a drag gesture to one undo point. Each press resets it.
        /// </summary>
        private bool _addedMoveUndo
        {
            get => _addedMoveUndoField;
            set
            {
                if (_addedMoveUndoField == value) return;
                _addedMoveUndoField = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Annotation currently open in the Entry. When it is non-null, losing focus updates or
        /// deletes it instead of creating a new one.
        /// </summary>
        private TextAnnotation _textAnnotationBeingUpdated
        {
            get => _textAnnotationBeingUpdatedField;
            set
            {
                if (Equals(_textAnnotationBeingUpdatedField, value)) return;
                _textAnnotationBeingUpdatedField = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Captured on press, at scale 1, together with the transformed canvas size, for subclasses
        /// to use, for example when keeping text in bounds.
        /// </summary>
        protected float SelectedTextAnnotationWidth
        {
            get => _selectedTextAnnotationWidthField;
            set
            {
                if (_selectedTextAnnotationWidthField == value) return;
                _selectedTextAnnotationWidthField = value;
                OnPropertyChanged();
            }
        }
        protected float SelectedTextAnnotationHeight
        {
            get => _selectedTextAnnotationHeightField;
            set
            {
                if (_selectedTextAnnotationHeightField == value) return;
                _selectedTextAnnotationHeightField = value;
                OnPropertyChanged();
            }
        }
        protected float TransformedCanvasWidth
        {
            get => _transformedCanvasWidthField;
            set
            {
                if (_transformedCanvasWidthField == value) return;
                _transformedCanvasWidthField = value;
                OnPropertyChanged();
            }
        }
        protected float TransformedCanvasHeight
        {
            get => _transformedCanvasHeightField;
            set
            {
                if (_transformedCanvasHeightField == value) return;
                _transformedCanvasHeightField = value;
                OnPropertyChanged();
            }
        }

        public AnnotationDrawingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Compares only text, font size and colour. A move alone does not count, so the unfocus
        /// handler writes the new position only when one of these changed.
        /// </summary>
        private bool TextAnnotationBeingUpdatedHasChanged(string text, float fontSize, string hexColor) =>
            _textAnnotationBeingUpdated.Text != text || _textAnnotationBeingUpdated.FontSize != fontSize
            || _textAnnotationBeingUpdated.HexColor != hexColor;

        private SKCanvasView _canvasView;
        private AbsoluteLayout _textLayout;
        private ContentView _textView;
        private Entry _textEntry;

        /// <summary>
        /// Builds the UI in code. The canvas sits under an AbsoluteLayout that holds the Entry at
        /// opacity 0. InputTransparent lets touches reach the canvas and also serves as the flag
        /// that no editor is showing.
        /// </summary>
        private void InitializeComponent()
        {
            _canvasView = new SKCanvasView { EnableTouchEvents = true };
            _canvasView.PaintSurface += OnCanvasViewPaintSurface;
            _canvasView.Touch += OnCanvasViewTouch;
            _textEntry = new Entry();
            _textEntry.Focused += OnTextEntryFocused;
            _textEntry.Unfocused += OnTextEntryUnfocused;
            _textView = new ContentView { Opacity = 0, Content = _textEntry };
            _textLayout = new AbsoluteLayout { InputTransparent = true, Children = { _textView } };
            Content = new Grid { Children = { _canvasView, _textLayout } };
        }

        public void InvalidateCanvas()
        {
            // Does nothing before the canvas exists.
            _canvasView?.InvalidateSurface();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            InvalidateCanvas();
        }

        protected override void OnLogicTriggerChanged()
        {
            InvalidateCanvas();
        }

        /// <summary>
        /// Clears the canvas, then draws each visible annotation that matches both IDs, choosing
        /// the draw call by type. Other annotation types are skipped. Unfinished strokes are drawn
        /// last with startY 0, because their points stay in touch coordinates until release shifts
        /// them by -startY. For example, with startY 50, a point at y 120 is stored as 70.
        /// </summary>
        protected virtual void CanvasViewPaintSurface(SKSurface surface, double startY = 0)
        {
            var canvas = surface.Canvas;
            canvas.Clear();
            if (AnnotationsViewModel == null)
                return;

            foreach (var annotation in AnnotationsViewModel.Annotations)
            {
                if (annotation.IsHidden)
                    continue;
                if (annotation.SectionID != AnnotationID || annotation.ContentID != ContentID)
                    continue;
                if (annotation is DrawingAnnotation drawingAnnotation)
                    DrawAnnotation(drawingAnnotation, canvas, startY);
                else if (annotation is TextAnnotation textAnnotation)
                    DrawTextAnnotation(textAnnotation, canvas, startY);
            }

            foreach (var annotation in _tempAnnotations)
                DrawAnnotation(annotation.Value, canvas, 0);
        }

        protected virtual void OnCanvasViewTouch(object sender, SKTouchEventArgs e)
        {
            OnCanvasViewTouch(e);
        }

        /// <summary>
        /// Ignores touches unless the view model is in annotating mode. Any tool other than
        /// TextEntry goes to Draw, including the eraser and an unset tool. Setting Handled to true
        /// tells SkiaSharp to keep sending Moved and Released events for this touch.
        /// </summary>
        protected void OnCanvasViewTouch(SKTouchEventArgs e, float translationX = 0, float translationY = 0)
        {
            if (!AnnotationsViewModel.IsAnnotating) return;
            if (e == null) return;

            var isDrawingTool = AnnotationsViewModel.SelectedTool != DrawingTool.TextEntry;
            if (isDrawingTool)
                Draw(e, translationX: translationX, translationY: translationY);
            else
                HandleTextToolTouch(e, translationX: translationX, translationY: translationY);
            _canvasView.InvalidateSurface();
            e.Handled = true;
        }

        protected virtual void HandleTextToolTouch(SKTouchEventArgs args, double startY = 0, float scale = 1,
            float translationX = 0f, float translationY = 0f)
        {
            // Canvas-pixel location plus translation. Hit-testing uses these values directly,
            // while dragging passes them through TransformPoint.
            var x = args.Location.X + translationX;
            var y = args.Location.Y + translationY;

            // Sets the drag flag, then detaches itself, so a fire counts only for the press that
            // started the timer.
            void OnDragTimerElapsed(object sender, ElapsedEventArgs eventArgs)
            {
                _isDragging = true;
                _dragTimer.Elapsed -= OnDragTimerElapsed;
            }

            switch (args.ActionType)
            {
                case SKTouchAction.Pressed:
                    _isDragging = false;
                    _addedMoveUndo = false;

                    // First TextEntry annotation in this section and content that overlaps the
                    // touch. The cast relies on the TextEntry tool meaning a TextAnnotation.
                    _selectedTextAnnotation = AnnotationsViewModel.Annotations
                        .Where(a => a.SectionID == AnnotationID && a.ContentID == ContentID && a.DrawingTool == DrawingTool.TextEntry).Cast<TextAnnotation>()
                        .Where(a => TextAnnotationOverlaps(a, x, y, scale, startY))
                        .FirstOrDefault();

                    if (_selectedTextAnnotation == null)
                    {
                        //add new text
                        var hideTextView = _textLayout.InputTransparent;

                        if (hideTextView)
                            UpdateTextEntryPositionAndShow(x, y);
                    }
                    else
                    {
                        // Captures the sizes and the starting touch point that a drag needs, then
                        // starts the hold timer.
                        var (width, height) = TransformCanvasSize(_canvasView.CanvasSize);
                        TransformedCanvasWidth = width;
                        TransformedCanvasHeight = height;
                        var (selectedTextAnnotationWidth, selectedTextAnnotationHeight) =
                            GetTextAnnotationDimensions(_selectedTextAnnotation, 1);
                        SelectedTextAnnotationWidth = selectedTextAnnotationWidth;
                        SelectedTextAnnotationHeight = selectedTextAnnotationHeight;
                        _transformedTextAnnotationTouchPoint = TransformPoint(x, y);
                        _dragTimer.Elapsed += OnDragTimerElapsed;
                        _dragTimer.Start();
                    }

                    break;
                case SKTouchAction.Moved:
                    if (_selectedTextAnnotation != null && _isDragging)
                    {
                       // The undo point is added before the first position change, so undo
                       // restores where the text started.
                       if (!_addedMoveUndo)
                      {
                            _addedMoveUndo = true;
                            AnnotationsViewModel.AddUndoPoint();
                        }
                        var (transformedX, transformedY) = TransformPoint(x, y);
                        // Example: last point (100,200), new point (110,195), so dx is 10 and dy
                        // is -5. A position of (40,60) becomes (50,55), then
                        // KeepTextAnnotationInBounds clamps it.
                        var dx = transformedX - _transformedTextAnnotationTouchPoint.X;
                        var dy = transformedY - _transformedTextAnnotationTouchPoint.Y;
                        _transformedTextAnnotationTouchPoint = (transformedX, transformedY);
                        var nextX = _selectedTextAnnotation.Position.X + dx;
                        var nextY = _selectedTextAnnotation.Position.Y + dy;
                        (nextX, nextY) = KeepTextAnnotationInBounds(nextX, nextY, startY);
                        _selectedTextAnnotation.Position = new Coordinate(nextX, nextY);
                        InvalidateCanvas();
                    }

                    break;
                case SKTouchAction.Released:
                    // Stops the timer and detaches the handler so a late fire cannot mark
                    // dragging. A press on text that ended without a drag opens the editor.
                    _dragTimer.Stop();
                    _dragTimer.Elapsed -= OnDragTimerElapsed;
                    if (_selectedTextAnnotation != null && !_isDragging)
                        EditTextAnnotation(_selectedTextAnnotation, startY);
                    _selectedTextAnnotation = null;
                    break;
                // A cancelled touch drops the selection without editing.
                case SKTouchAction.Cancelled:
                    _selectedTextAnnotation = null;
                    _dragTimer.Stop();
                    _dragTimer.Elapsed -= OnDragTimerElapsed;
                    break;
            }
        }

        protected virtual (float X, float Y) TransformPoint(float x, float y)
        {
            return (x, y);
        }
        
        protected virtual (float Width, float Height) TransformCanvasSize(SKSize canvasSize)
        {
              return (canvasSize.Width, canvasSize.Height);
        }
        protected virtual (float X, float Y) GetTextAnnotationEditPoint(TextAnnotation textAnnotation, double yOffset)
        {
            // Converts the stored position to screen pixels using density times font scale, after
            // subtracting yOffset. Example: density 2, scale 1.5, position (10,40) and offset 20
            // give (30,60). UpdateTextEntryPositionAndShow then divides by density to get layout
            // units (15,30).
            var screenFactor = FormsApp.ScreenDensity * FormsApp.ChartCustomizations.ChartFontScale;
            var x = textAnnotation.Position.X * screenFactor;
            var y = (textAnnotation.Position.Y - yOffset) * screenFactor;
            return ((float) x, (float) y);
        }

        /// <summary>
        /// Hook run on each new stroke before it is stored. It does nothing here.
        /// </summary>
        protected virtual void TransformAnnotation(DrawingAnnotation annotation)
        {
        }

        protected virtual void DrawAnnotation(DrawingAnnotation annotation, SKCanvas canvas, double startY)
        {
            AnnotationExtensions.Draw(annotation, canvas, startY);
        }

        protected virtual double GetFontSizeForEditor()
        {
            return AnnotationsViewModel.ScaledTextFontSize;
        }

        protected virtual float TransformFontSize(float fontSize)
        {
            return fontSize;
        }

        /// <summary>
        /// Hook run on a created or updated text annotation before it is handed over or redrawn. It
        /// does nothing here.
        /// </summary>
        protected virtual void TransformTextAnnotation(TextAnnotation textAnnotation)
        {
        }

        protected virtual void DrawTextAnnotation(TextAnnotation textAnnotation, SKCanvas canvas, double startY)
        {
            AnnotationExtensions.Draw(textAnnotation, canvas, startY);
        }

        protected virtual (float Width, float Height) GetTextAnnotationDimensions(TextAnnotation textAnnotation,
            float scale)
        {
            // Width and height come from the bounds of the text's path at the given scale. The
            // path is disposed after it is measured.
            using (var path = textAnnotation.GetPath(scale))
                return (path.Bounds.Width, path.Bounds.Height);
        }

        protected virtual (double X, double Y) KeepTextAnnotationInBounds(double x, double y, double startY)
        {
            return (x, y);
        }

        protected virtual bool TextAnnotationOverlaps(TextAnnotation textAnnotation, float x, float y, float scale,
            double startY)
        {
            return textAnnotation.Overlaps(x, y, scale, startY);
        }

        /// <summary>
        /// Builds a stroke from a touch sequence. Press starts a path only when a tool is selected,
        /// and the eraser uses a transparent colour. Moves add points only while the finger is in
        /// contact. Release commits the stroke and cancel discards it.
        /// </summary>
        protected virtual void Draw(SKTouchEventArgs args, double startY = 0, float translationX = 0, float translationY = 0)
        {
            var (transformedX, transformedY) = TransformPoint(args.Location.X + translationX, args.Location.Y + translationY);
            var point = new Coordinate(transformedX, transformedY);
            var color = AnnotationsViewModel.SelectedTool == DrawingTool.Eraser
                ? Color.Transparent
                : AnnotationsViewModel.SelectedColor;

            switch (args.ActionType)
            {
                case SKTouchAction.Pressed:
                    if (AnnotationsViewModel.SelectedTool.HasValue)
                    {
                        var path = new DrawingPath();
                        path.AddPoint(point.X, point.Y);
                        var idAndPath = new DrawingAnnotation(path, AnnotationsViewModel.SelectedTool.Value,
                            color.ToHex(), (float) AnnotationsViewModel.StrokeWidth, AnnotationID, ContentID);
                        TransformAnnotation(idAndPath);
                        // Replaces any unfinished stroke that already uses this touch id.
                        _tempAnnotations[args.Id] = idAndPath;
                    }

                    break;
                case SKTouchAction.Moved:
                    if (!args.InContact)
                        break;
                    if (_tempAnnotations.TryGetValue(args.Id, out var currentPath))
                        currentPath.Path.AddPoint(point.X, point.Y);
                    break;
                case SKTouchAction.Released:
                    if (!(_tempAnnotations.TryGetValue(args.Id, out var annotation)))
                        break;
                    // Shifts the stroke by -startY into annotation coordinates, then passes it to
                    // the view model and forgets it.
                    annotation.Path = annotation.Path.MovePoints(-startY);
                    AnnotationsViewModel.AddAnnotation(annotation);

                    _tempAnnotations.Remove(args.Id);
                    break;
                case SKTouchAction.Cancelled:
                    _tempAnnotations.Remove(args.Id);
                    break;
            }
        }

        private void OnTextEntryFocused(object sender, FocusEventArgs e)
        {
            // When an existing annotation is being edited, puts the cursor at the end of its text.
            if (!string.IsNullOrWhiteSpace(_textEntry.Text))
                _textEntry.CursorPosition = _textEntry.Text.Length;
        }
        
        /// <summary>
        /// Commits the editor when it loses focus. Non-blank text creates a new annotation or
        /// updates the one being edited. Blank text deletes the edited annotation, or discards new
        /// text. The editor is then cleared and hidden in every case.
        /// </summary>
        private async void OnTextEntryUnfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_textEntry.Text))
            {
                // Polls every 250 ms until a view model is bound, keeping the UI context for the
                // code that follows.
                while (AnnotationsViewModel == null)
                    await Task.Delay(250).ConfigureAwait(true);
                var fontSize = AnnotationsViewModel.TextSize;
                var color = AnnotationsViewModel.SelectedColor.ToHex();
                // Converts the overlay's layout-unit position back to pixels, the reverse of the
                // division in UpdateTextEntryPositionAndShow.
                var position = new Coordinate(_textView.X * FormsApp.ScreenDensity,
                    _textView.Y * FormsApp.ScreenDensity);
                if (_textAnnotationBeingUpdated == null)
                {
                    var textAnnotation = new TextAnnotation(_textEntry.Text, fontSize, position, color, AnnotationID, ContentID);
                    TransformTextAnnotation(textAnnotation);
                    AnnotationsViewModel.AddAnnotation(textAnnotation);
                }
                else
                {
                    if (TextAnnotationBeingUpdatedHasChanged(_textEntry.Text, fontSize, color))
                    {
                        AnnotationsViewModel.AddUndoPoint();
                        _textAnnotationBeingUpdated.Text = (string) _textEntry.Text;
                        _textAnnotationBeingUpdated.FontSize = fontSize;
                        _textAnnotationBeingUpdated.Position = position;
                        _textAnnotationBeingUpdated.HexColor = color;
                        TransformTextAnnotation(_textAnnotationBeingUpdated);
                    }
                    // Shown again even when nothing changed, because EditTextAnnotation hid it.
                    _textAnnotationBeingUpdated.IsHidden = false;
                    _textAnnotationBeingUpdated = null;
                }
            }
            else if (_textAnnotationBeingUpdated != null)
            {
                AnnotationsViewModel.DeleteAnnotation(_textAnnotationBeingUpdated);
                _textAnnotationBeingUpdated = null;
            }
            _textEntry.Text = string.Empty;
            _textLayout.InputTransparent = true;
            _textView.Opacity = 0;
            InvalidateCanvas();
        }

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var surface = e.Surface;
            // Paints with startY 0. Subclasses can call CanvasViewPaintSurface with a different
            // offset.
            CanvasViewPaintSurface(surface);
        }

        private void UpdateTextEntryPositionAndShow(float x, float y)
        {
            // Pixel coordinates are divided by screen density to get layout units. The Entry sizes
            // itself.
            AbsoluteLayout.SetLayoutBounds(_textView,
                new Rectangle(x / FormsApp.ScreenDensity, y / FormsApp.ScreenDensity, AbsoluteLayout.AutoSize,
                    AbsoluteLayout.AutoSize));
            // Runs on the main thread. It makes the overlay take touches, shows it, sets the font
            // size, then focuses after 200 ms.
            Device.BeginInvokeOnMainThread(async () =>
            {
                _textLayout.InputTransparent = false;
                _textView.Opacity = 1;
                _textEntry.FontSize = GetFontSizeForEditor();
                await Task.Delay(200).ConfigureAwait(true);
                _textEntry.Focus();
            });
        }

        private void EditTextAnnotation(TextAnnotation annotation, double yOffset)
        {
            // Hidden so the canvas does not draw the text under the editor until the edit is
            // committed.
            annotation.IsHidden = true;
            _textAnnotationBeingUpdated = annotation;
            _textEntry.Text = annotation.Text;
            var (x, y) = GetTextAnnotationEditPoint(annotation, yOffset);
            UpdateTextEntryPositionAndShow(x, y);
        }
    }
}
