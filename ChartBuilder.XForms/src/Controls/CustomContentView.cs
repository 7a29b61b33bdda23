/*
 * Sizes itself to a fixed aspect ratio, where height equals width times AspectRatio, inside width
 * and height limits held as properties. OnMeasure ignores the constraints the layout passes in and
 * uses WidthConstraint, HeightConstraint, SizePriority and ForcePriority instead. Changing either
 * limit or SizePriority invalidates the measure, so the layout measures again. Changing
 * AspectRatio or ForcePriority does not.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{


    public class CustomContentView : ContentView
    {

        /// <summary>
        /// The default of 1.0 gives a square. With a ratio of 0, the width-first path yields zero
        /// height and the height-first path divides to an infinite width.
        /// </summary>
        public static readonly BindableProperty AspectRatioProperty =
            BindableProperty.Create(nameof(AspectRatio), typeof(float), typeof(CustomContentView), 1.0f, BindingMode.TwoWay, null, null);

        /// <summary>
        /// Positive infinity, the default, means no width limit.
        /// </summary>
        public static readonly BindableProperty WidthConstraintProperty =
            BindableProperty.Create(nameof(WidthConstraint), typeof(float), typeof(CustomContentView), float.PositiveInfinity, BindingMode.TwoWay, null, OnWidthConstraintChanged);

        public static readonly BindableProperty HeightConstraintProperty =
            BindableProperty.Create(nameof(HeightConstraint), typeof(float), typeof(CustomContentView), float.PositiveInfinity, BindingMode.TwoWay, null, OnHeightConstraintChanged);

        /// <summary>
        /// Its change callback, OnTestChanged, invalidates the measure like the two limit callbacks
        /// do.
        /// </summary>
        public static readonly BindableProperty SizePriorityProperty =
            BindableProperty.Create(nameof(SizePriority), typeof(SizePriority), typeof(CustomContentView), null, BindingMode.TwoWay, null, OnTestChanged);

        public static readonly BindableProperty ForcePriorityProperty =
            BindableProperty.Create(nameof(ForcePriority), typeof(bool), typeof(CustomContentView), null, BindingMode.TwoWay, null, null);

        public float AspectRatio
        {
            get
            {
                return (float)GetValue(AspectRatioProperty);
            }
            set
            {
                if (AspectRatio == value)
                {
                    return;
                }

                SetValue(AspectRatioProperty, value);
                OnPropertyChanged(nameof(AspectRatio));
            }
        }

        public float WidthConstraint
        {
            get
            {
                return (float)GetValue(WidthConstraintProperty);
            }
            set
            {
                if (WidthConstraint == value)
                {
                    return;
                }

                SetValue(WidthConstraintProperty, value);
                OnPropertyChanged(nameof(WidthConstraint));
            }
        }

        public float HeightConstraint
        {
            get
            {
                return (float)GetValue(HeightConstraintProperty);
            }
            set
            {
                if (HeightConstraint == value)
                {
                    return;
                }

                SetValue(HeightConstraintProperty, value);
                OnPropertyChanged(nameof(HeightConstraint));
            }
        }

        public SizePriority SizePriority
        {
            get
            {
                return (SizePriority)GetValue(SizePriorityProperty);
            }
            set
            {
                if (SizePriority == value)
                {
                    return;
                }

                SetValue(SizePriorityProperty, value);
                OnPropertyChanged(nameof(SizePriority));
            }
        }

        public bool ForcePriority
        {
            get
            {
                return (bool)GetValue(ForcePriorityProperty);
            }
            set
            {
                if (ForcePriority == value)
                {
                    return;
                }

                SetValue(ForcePriorityProperty, value);
                OnPropertyChanged(nameof(ForcePriority));
            }
        }


        /// <summary>
        /// Returns the base measure only when both limits are infinite or the priority is None. If
        /// a single limit is infinite, the aspect calculation still runs. For example, Width
        /// priority with WidthConstraint 300, infinite height and ratio 0.5 gives 300 by 150.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if ((WidthConstraint == double.PositiveInfinity && HeightConstraint == double.PositiveInfinity) || SizePriority == Controls.SizePriority.None)
            {
                return base.OnMeasure(widthConstraint, heightConstraint);
            }
            double actualWidth, actualHeight;

            // Width priority keeps the width limit and derives the height. If that height exceeds
            // the height limit, the size shrinks to fit unless ForcePriority is set. For example,
            // width 400, height 150 and ratio 0.5 give an ideal height of 200, which is over 150,
            // so the result is 300 by 150; with ForcePriority it is 400 by 200.
            if (SizePriority == Controls.SizePriority.Width)
            {
                var idealHeight = WidthConstraint * AspectRatio;
                if (idealHeight <= HeightConstraint || ForcePriority)
                {
                    actualWidth = WidthConstraint;
                    actualHeight = idealHeight;
                }

                else
                {
                    actualWidth = HeightConstraint / AspectRatio;
                    actualHeight = HeightConstraint;
                }
            }

            else
            {
                // Any priority other than Width or None keeps the height limit and derives width
                // as height divided by ratio. For example, height 300, width 200 and ratio 0.5
                // give an ideal width of 600, which is over 200, so the result is 200 by 100.
                var idealWidth = HeightConstraint / AspectRatio;
                if (idealWidth <= WidthConstraint || ForcePriority)
                {
                    actualWidth = idealWidth;
                    actualHeight = HeightConstraint;
                }

                else
                {
                    actualWidth = WidthConstraint;
                    actualHeight = WidthConstraint * AspectRatio;
                }
            }


            // The content's own measurement is never consulted on this path, and the request
            // doubles as the minimum size.
            return new SizeRequest(new Size(actualWidth, actualHeight));
        }

        /// <summary>
        /// Invalidating makes the parent layout call OnMeasure again, so the new limit takes
        /// effect.
        /// </summary>
        private static void OnWidthConstraintChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CustomContentView)bindable).InvalidateMeasure();
        }

        private static void OnHeightConstraintChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CustomContentView)bindable).InvalidateMeasure();
        }

        private static void OnTestChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CustomContentView)bindable).InvalidateMeasure();
        }
    }
}
