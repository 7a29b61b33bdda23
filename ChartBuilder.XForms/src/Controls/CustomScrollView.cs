/*
 * A scroll view that adds bindable scroll and zoom settings and three events for left swipe, right
 * swipe and zoom reset. The On methods are public, so code outside the class can raise these
 * events. Each On method does nothing when no handler is attached. Minimum and maximum zoom both
 * default to 1.0, so the only scale allowed is 1.0 until they are changed.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomScrollView : ScrollView
    {
        /// <summary>
        /// Defaults to true and has no change callback, so setting it only stores the value and
        /// notifies.
        /// </summary>
        public static readonly BindableProperty IsScrollEnabledProperty =
        BindableProperty.Create(nameof(IsScrollEnabled), typeof(bool), typeof(CustomScrollView), true, BindingMode.TwoWay, null, null);

        public static readonly BindableProperty IsZoomEnabledProperty =
        BindableProperty.Create(nameof(IsZoomEnabled), typeof(bool), typeof(CustomScrollView), true, BindingMode.TwoWay, null, null);

        /// <summary>
        /// Nothing in this class checks that the minimum stays at or below the maximum.
        /// </summary>
        public static readonly BindableProperty MinimumZoomScaleProperty =
        BindableProperty.Create(nameof(MinimumZoomScale), typeof(float), typeof(CustomScrollView), 1.0f, BindingMode.TwoWay, null, null);

        public static readonly BindableProperty MaximumZoomScaleProperty =
        BindableProperty.Create(nameof(MaximumZoomScale), typeof(float), typeof(CustomScrollView), 1.0f, BindingMode.TwoWay, null, null);

        /// <summary>
        /// Parameterless actions, so handlers learn only that the gesture happened, not where or
        /// how far.
        /// </summary>
        public event System.Action SwipedLeft;
        public event System.Action SwipedRight;
        public event System.Action ZoomReset;

        public bool IsScrollEnabled
        {
            get
            {
                return (bool)GetValue(IsScrollEnabledProperty);
            }
            set
            {
                if (IsScrollEnabled == value)
                {
                    return;
                }

                SetValue(IsScrollEnabledProperty, value);
                OnPropertyChanged(nameof(IsScrollEnabled));
            }
        }

        public bool IsZoomEnabled
        {
            get
            {
                return (bool)GetValue(IsZoomEnabledProperty);
            }
            set
            {
                if (IsZoomEnabled == value)
                {
                    return;
                }

                SetValue(IsZoomEnabledProperty, value);
                OnPropertyChanged(nameof(IsZoomEnabled));
            }
        }

        public float MinimumZoomScale
        {
            get
            {
                return (float)GetValue(MinimumZoomScaleProperty);
            }
            set
            {
                if (MinimumZoomScale == value)
                {
                    return;
                }

                SetValue(MinimumZoomScaleProperty, value);
                OnPropertyChanged(nameof(MinimumZoomScale));
            }
        }

        public float MaximumZoomScale
        {
            get
            {
                return (float)GetValue(MaximumZoomScaleProperty);
            }
            set
            {
                if (MaximumZoomScale == value)
                {
                    return;
                }

                SetValue(MaximumZoomScaleProperty, value);
                OnPropertyChanged(nameof(MaximumZoomScale));
            }
        }

        /// <summary>
        /// With no subscribers the call does nothing.
        /// </summary>
        public void OnSwipedLeft()
        {
            SwipedLeft?.Invoke();
        }

        public void OnSwipedRight()
        {
            SwipedRight?.Invoke();
        }

        /// <summary>
        /// Only raises ZoomReset; no zoom value is changed in this class.
        /// </summary>
        public void OnZoomReset()
        {
            ZoomReset?.Invoke();
        }
    }
}
