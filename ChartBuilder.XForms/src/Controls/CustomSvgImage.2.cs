/*
 * An SVG cached image that can be tinted with a solid colour and can switch its own visual state.
 * Setting FillColor replaces the image's transformations with a single tint transformation built
 * from the colour's hex value. CurrentState is registered as an attached property. Each non-empty
 * new value is passed to VisualStateManager.GoToState for the element.
 */
using System;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using System.Collections.Generic;
using Color = Xamarin.Forms.Color;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomSvgImage : SvgCachedImage
    {
        /// <summary>
        /// Defaults to transparent, and the callback runs only on a change, so no tint is applied
        /// until a different colour is set.
        /// </summary>
        public static Xamarin.Forms.BindableProperty FillColorProperty = BindableProperty.Create("FillColor", typeof(Color), typeof(CustomSvgImage), Color.Transparent, BindingMode.TwoWay, null, OnFillColorChanged, null, null, null);

        /// <summary>
        /// Registered as attached with VisualElement as the declaring type, and its callback casts
        /// the target to VisualElement rather than to this class.
        /// </summary>
        public static readonly BindableProperty CurrentStateProperty =
            BindableProperty.CreateAttached("CurrentState", typeof(string), typeof(VisualElement), "",
                BindingMode.TwoWay, null, CurrentStatePropertyChanged);

        public string CurrentState
        {
            get
            {
                return (string)GetValue(CurrentStateProperty);
            }

            set
            {
                if (CurrentState == value)
                {
                    return;
                }

                SetValue(CurrentStateProperty, value);
                OnPropertyChanged(nameof(CurrentState));
            }

        }

        public Color FillColor
        {
            get
            {
                return (Color)GetValue(FillColorProperty);
            }

            set
            {
                if (FillColor == value)
                {
                    return;
                }

                SetValue(FillColorProperty, value);
                OnPropertyChanged(nameof(FillColor));
            }

        }

        private static void OnFillColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as CustomSvgImage;
            if (control == null)
            {
                return;

            }

            // Returns without tinting unless the new value unboxes to a Color.
            if (!(newValue is Color newValueVal))
            {
                return;

            }

            control.ApplyColorImageColorTint(newValueVal);
        }

        private static void CurrentStatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Null or empty state names are ignored, so clearing the property leaves the element
            // in its current visual state.
            if (string.IsNullOrEmpty(Convert.ToString(newValue)))
                return;

            GoToState((VisualElement)bindable, (string)newValue);
        }

        private static void GoToState(VisualElement bindable, string newValue)
        {
            VisualStateManager.GoToState(bindable, newValue);
        }

        /// <summary>
        /// Replaces the transformation list instead of adding to it, so any transformation set
        /// before is dropped.
        /// </summary>
        private void ApplyColorImageColorTint(Color color)
        {
            var hex = color.ToHex();

            var tintTransformation = new TintTransformation { EnableSolidColor = true, HexColor = hex };

            Transformations = new List<ITransformation> { tintTransformation };
        }
    }
}
