/*
 * A panel at the bottom of a page that is either expanded to its HeightRequest or collapsed so
 * that only CollapsedHeight of it shows. Dragging it up expands it and dragging it down collapses
 * it; a tap on the handle at its top toggles it. IsExpanded can be bound, e.g. by the views in the
 * sheet that show more when it is expanded.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    [ContentProperty(nameof(BottomSheetContent))]
    public class BottomSheet : ContentView
    {
        public static readonly BindableProperty CollapsedHeightProperty = BindableProperty.Create(nameof(CollapsedHeight), typeof(double), typeof(BottomSheet), 0d, propertyChanged: OnLayoutStateChanged);
        public static readonly BindableProperty BottomSheetContentProperty = BindableProperty.Create(nameof(BottomSheetContent), typeof(View), typeof(BottomSheet), propertyChanged: OnBottomSheetContentChanged);
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(BottomSheet), false, BindingMode.TwoWay, propertyChanged: OnLayoutStateChanged);

        private readonly Grid _contentGrid;
        private double _panStartTranslation;

        public BottomSheet()
        {
            VerticalOptions = LayoutOptions.End;
            SetDynamicResource(BackgroundColorProperty, "BackgroundColor");

            var handle = new BoxView { HeightRequest = 4, WidthRequest = 36, CornerRadius = 2, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 8) };
            handle.SetDynamicResource(BoxView.ColorProperty, "SeparatorColor");
            var handleTap = new TapGestureRecognizer();
            handleTap.Tapped += (s, e) => IsExpanded = !IsExpanded;
            var handleArea = new ContentView { Content = handle, GestureRecognizers = { handleTap } };

            _contentGrid = new Grid();
            Content = new StackLayout { Spacing = 0, Children = { handleArea, _contentGrid } };

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);
        }

        public double CollapsedHeight
        {
            get => (double)GetValue(CollapsedHeightProperty);
            set => SetValue(CollapsedHeightProperty, value);
        }

        public View BottomSheetContent
        {
            get => (View)GetValue(BottomSheetContentProperty);
            set => SetValue(BottomSheetContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        private double CollapsedTranslation => Height > CollapsedHeight ? Height - CollapsedHeight : 0;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            TranslationY = IsExpanded ? 0 : CollapsedTranslation;
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _panStartTranslation = TranslationY;
                    break;
                case GestureStatus.Running:
                    TranslationY = System.Math.Min(CollapsedTranslation, System.Math.Max(0, _panStartTranslation + e.TotalY));
                    break;
                case GestureStatus.Completed:
                case GestureStatus.Canceled:
                    var direction = TranslationY < _panStartTranslation ? DragDirection.Up
                        : TranslationY > _panStartTranslation ? DragDirection.Down : DragDirection.None;
                    if (direction != DragDirection.None)
                        IsExpanded = direction == DragDirection.Up;
                    UpdateTranslation();
                    break;
            }
        }

        private void UpdateTranslation() => this.TranslateTo(0, IsExpanded ? 0 : CollapsedTranslation, 250, Easing.CubicOut);

        private static void OnLayoutStateChanged(BindableObject bindable, object oldValue, object newValue) => ((BottomSheet)bindable).UpdateTranslation();

        private static void OnBottomSheetContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var sheet = (BottomSheet)bindable;
            sheet._contentGrid.Children.Clear();
            if (newValue is View view)
                sheet._contentGrid.Children.Add(view);
        }
    }
}
