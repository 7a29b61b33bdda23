/*
 * Extends the cached image with three bindable properties that together drive a circular crop.
 * Each property's change callback reads the other two current values and calls ApplyCropToCircle,
 * so changing any one of them rebuilds the whole transformation list. When cropping is on, the
 * list is replaced with a single circle transformation built from the border size and the border
 * colour as hex. When cropping is off, the list is replaced with an empty one.
 */
using FFImageLoading.Forms;
using FFImageLoading.Work;
using Xamarin.Forms;
using System.Collections.Generic;
using FFImageLoading.Transformations;
using Color = Xamarin.Forms.Color;
using System.IO;

namespace ChartBuilder.XForms.Controls
{

    public class CustomCachedImage : CachedImage
    {
        /// <summary>
        /// Defaults to false, and the change callback runs only on an actual change, so no crop is
        /// applied until the value becomes true.
        /// </summary>
        public static BindableProperty CropToCircleProperty = BindableProperty.Create("CropToCircle", typeof(bool), typeof(CustomCachedImage), false, BindingMode.TwoWay, null, OnCropToCircleChanged, null, null, null);
        public static BindableProperty CircleBorderSizeProperty = BindableProperty.Create("CircleBorderSize", typeof(double), typeof(CustomCachedImage), 0.0, BindingMode.TwoWay, null, OnCircleBorderSizeChanged, null, null, null);
        public static BindableProperty CircleBorderColorProperty = BindableProperty.Create("CircleBorderColor", typeof(Color), typeof(CustomCachedImage), Color.Transparent, BindingMode.TwoWay, null, OnCircleBorderColorChanged, null, null, null);

        public bool CropToCircle
        {
            get
            {
                return (bool)GetValue(CropToCircleProperty);
            }
            set
            {
                // An equal value returns early, so no work or notification happens on a repeat
                // assignment.
                if (CropToCircle == value)
                {
                    return;
                }

                SetValue(CropToCircleProperty, value);
                OnPropertyChanged("CropToCircle");
            }
        }

        public double CircleBorderSize
        {
            get
            {
                return (double)GetValue(CircleBorderSizeProperty);
            }
            set
            {
                if (CircleBorderSize == value)
                {
                    return;
                }

                SetValue(CircleBorderSizeProperty, value);
                OnPropertyChanged("CircleBorderSize");
            }
        }

        public Color CircleBorderColor
        {
            get
            {
                return (Color)GetValue(CircleBorderColorProperty);
            }
            set
            {
                if (CircleBorderColor == value)
                {
                    return;
                }

                SetValue(CircleBorderColorProperty, value);
                OnPropertyChanged("CircleBorderColor");
            }
        }


        /// <summary>
        /// The binding system calls this after CropToCircle changes. The border values are read
        /// from the control's current properties, so a border set earlier still applies when
        /// cropping is turned on.
        /// </summary>
        private static void OnCropToCircleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as CustomCachedImage;
            if (control == null)
            {
                return;
            }

            // Returns without applying anything unless the new value unboxes to a bool.
            if (!(newValue is bool newValueVal))
            {
                return;
            }

            control.ApplyCropToCircle(newValueVal, control.CircleBorderSize, control.CircleBorderColor);
        }

        /// <summary>
        /// A border change rebuilds the transformation only if CropToCircle is already true;
        /// otherwise ApplyCropToCircle just clears the list.
        /// </summary>
        private static void OnCircleBorderSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as CustomCachedImage;
            if (control == null)
            {
                return;
            }

            if (!(newValue is double newValueVal))
            {
                return;
            }

            control.ApplyCropToCircle(control.CropToCircle, newValueVal, control.CircleBorderColor);
        }

        private static void OnCircleBorderColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as CustomCachedImage;
            if (control == null)
            {
                return;
            }

            if (!(newValue is Color newValueVal))
            {
                return;
            }

            control.ApplyCropToCircle(control.CropToCircle, control.CircleBorderSize, newValueVal);
        }

        /// <summary>
        /// With crop on, borderSize 2 and Color.Red give one circle transformation with BorderSize
        /// 2 and that colour's hex string. The list is replaced outright, so any other
        /// transformation on the image is discarded.
        /// </summary>
        private void ApplyCropToCircle(bool crop, double borderSize, Color borderColor)
        {
            if (crop)
            {
                var borderHexColor = borderColor.ToHex();

                var circleTransformation = new CircleTransformation
                {
                    BorderSize = borderSize,
                    BorderHexColor = borderHexColor
                };

                Transformations = new List<ITransformation> { circleTransformation };
            }

            else
            {
                // Assigning a new empty list, rather than clearing the existing one in place,
                // raises the property change so the image is reloaded without the crop.
                Transformations = new List<ITransformation>();
            }
        }

    }
}
