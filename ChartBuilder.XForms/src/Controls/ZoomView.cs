/*
 * Holds zoom and swipe state for its content. Bindable properties carry the touch-transform flag,
 * the interaction flag and the zoom limits. Plain notifying properties carry the current
 * translation and scale, and two events report swipes. The class handles no gestures itself: it
 * stores values, and it raises SwipedLeft or SwipedRight only when OnSwipedLeft or OnSwipedRight
 * is called. Both zoom limits default to 1, so the allowed range is the single value 1 until a
 * consumer widens it.
 */
using System;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    /// <summary>
    /// SwipeThreshold (75) and EdgeOffset (100) are static and get-only. Every instance shares
    /// them, and they can't change at runtime.
    /// </summary>
    public class ZoomView : ContentView
    {
        /// <summary>
        /// Bindable property controlling whether or not ZoomView and consumers of this
        /// control will translate on touch events to the right translation according
        /// to the device the control is being used on.
        /// </summary>
        public static readonly BindableProperty ApplyTransformToTouchInputProperty = BindableProperty.Create(
            "ApplyTransformToTouchInput",
            typeof(bool),
            typeof(ZoomView),
            true,
            BindingMode.OneWay);

        /// <summary>
        /// Bindable property controlling whether or not the user can interact with the
        /// bindable content via touch events.
        /// </summary>
        public static readonly BindableProperty IsUserInteractionEnabledProperty = BindableProperty.Create(
            "IsUserInteractionEnabled",
            typeof(bool),
            typeof(ZoomView),
            true,
            BindingMode.OneWay);

        /// <summary>
        /// Bindable property controlling the maximum times the user can zoom on the bindable
        /// content in the control.
        /// </summary>
        public static readonly BindableProperty MaximumZoomScaleProperty = BindableProperty.Create(
            "MaximumZoomScale",
            typeof(float),
            typeof(ZoomView),
            1f,
            BindingMode.OneWay);

        /// <summary>
        /// Bindable property controlling the minimum times the user can zoom on the bindable
        /// content in the control.
        /// </summary>
        public static readonly BindableProperty MinimumZoomScaleProperty = BindableProperty.Create(
            "MinimumZoomScale",
            typeof(float),
            typeof(ZoomView),
            1f,
            BindingMode.OneWay);

        /// <summary>
        /// Raised when the user swipes to the left on the control.
        /// </summary>
        public event Action SwipedLeft;

        /// <summary>
        /// Raised when the user swipes to the right on the control
        /// </summary>
        public event Action SwipedRight;

        /// <summary>
        /// The minimum amount of leftwards or rightwards swipe the user has,
        /// and must move passed this amount to trigger a swipe event.
        /// </summary>
        public static double SwipeThreshold { get; } = 75;

        /// <summary>
        /// The amount away to remove from the end of the screen.
        /// </summary>
        public static double EdgeOffset { get; } = 100;

        /// <summary>
        /// Whether or not the element will transform the touch input coordinate space
        /// </summary>
        public bool ApplyTransformToTouchInput
        {
            get { return (bool)GetValue(ApplyTransformToTouchInputProperty); }
            set
            {
                // The equality guard skips SetValue and the explicit notification when the value
                // is unchanged. Every setter in this class repeats this pattern.
                if (ApplyTransformToTouchInput == value) return;

                SetValue(ApplyTransformToTouchInputProperty, value);
                OnPropertyChanged(nameof(ApplyTransformToTouchInput));
            }
        }

        /// <summary>
        /// Whether or not the element can respond and / or be interacted with using touch events.
        /// </summary>
        public bool IsUserInteractionEnabled
        {
            get { return (bool)GetValue(IsUserInteractionEnabledProperty); }
            set
            {
                // Assigning the current value raises no PropertyChanged, so bindings don't react
                // to repeated assignments.
                if (IsUserInteractionEnabled == value) return;

                SetValue(IsUserInteractionEnabledProperty, value);
                OnPropertyChanged(nameof(IsUserInteractionEnabled));
            }
        }

        /// <summary>
        /// The maximum amount the element can be zoomed on user interaction (but not programmatically).
        /// </summary>
        public float MaximumZoomScale
        {
            get { return (float)GetValue(MaximumZoomScaleProperty); }
            set
            {
                // The float comparison is exact, so a value that differs only by rounding still
                // counts as a change and notifies.
                if (MaximumZoomScale == value) return;

                SetValue(MaximumZoomScaleProperty, value);
                OnPropertyChanged(nameof(MaximumZoomScale));
            }
        }

        /// <summary>
        /// The minimum amount the element can be zoomed on user interaction (but not programatically).
        /// </summary>
        public float MinimumZoomScale
        {
            get { return (float)GetValue(MinimumZoomScaleProperty); }
            set
            {
                if (MinimumZoomScale == value) return;

                SetValue(MinimumZoomScaleProperty, value);
                OnPropertyChanged(nameof(MinimumZoomScale));
            }
        }

        /// <summary>
        /// The x-axis translated amount the zoomview is currently shown. Can be either positive or negative.
        /// Used programmatically on iOS as it cannot directly detect other scrollview translations.
        /// </summary>
        float appliedTranslationX;
        /// <summary>
        /// Backed by a plain field rather than a BindableProperty, so it can't be a binding target.
        /// Changes notify only through OnPropertyChanged.
        /// </summary>
        public float AppliedTranslationX
        {
            get => appliedTranslationX;
            set
            {
                // Setting the same translation twice raises only one PropertyChanged, for the
                // first change.
                if (appliedTranslationX == value) return;

                appliedTranslationX = value;
                OnPropertyChanged(nameof(AppliedTranslationX));
            }
        }

        /// <summary>
        /// The y-axis translated amount the zoomview is currently shown. Can be either positive or negative.
        /// Used programmatically on iOS as it cannot directly detect other scrollview translations.
        /// </summary>
        float appliedTranslationY;
        /// <summary>
        /// Works the same way as AppliedTranslationX: a plain field, an exact float guard and a
        /// notification by name.
        /// </summary>
        public float AppliedTranslationY
        {
            get => appliedTranslationY;
            set
            {
                if (appliedTranslationY == value) return;

                appliedTranslationY = value;
                OnPropertyChanged(nameof(AppliedTranslationY));
            }
        }

        /// <summary>
        /// How much the element is currently scaled to.
        /// </summary>
        float appliedScale = 1f;
        /// <summary>
        /// Starts at 1f, the same value as the default MinimumZoomScale and MaximumZoomScale, so
        /// the scale begins inside the default range.
        /// </summary>
        public float AppliedScale
        {
            get => appliedScale;
            set
            {
                if (appliedScale == value) return;

                appliedScale = value;
                OnPropertyChanged(nameof(AppliedScale));
            }
        }

        /// <summary>
        /// Fires the SwipedLeft event handler if it has one attached.
        /// </summary>
        public void OnSwipedLeft()
        {
            // The null-conditional invoke makes this a no-op when there are no subscribers. It is
            // public, so code outside the class can raise the event.
            SwipedLeft?.Invoke();
        }

        /// <summary>
        /// Fires the SwipedRight event handler if it has one attached.
        /// </summary>
        public void OnSwipedRight()
        {
            // Follows the same rule as OnSwipedLeft: no subscribers means nothing happens.
            SwipedRight?.Invoke();
        }
    }
}
