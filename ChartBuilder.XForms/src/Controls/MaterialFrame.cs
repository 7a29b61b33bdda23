/*
 * Extends Frame with three bindable shadow settings: radius, vertical offset and opacity, which
 * default to 2, 2 and 0.5. The class only stores and reports these values. Each setter skips an
 * unchanged value, writes through SetValue and then raises PropertyChanged for that property.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class MaterialFrame : Frame
    {
        #region Public Fields
        
        /// <summary>
        /// Xamarin.Forms rejects a default whose type differs from the declared return type, so
        /// these defaults must stay float literals such as 2f rather than 2.
        /// </summary>
        public static Xamarin.Forms.BindableProperty ShadowRadiusProperty = BindableProperty.Create(nameof(ShadowRadius), typeof(float),  typeof(MaterialFrame), 2f, BindingMode.TwoWay);
        public static Xamarin.Forms.BindableProperty ShadowYOffsetProperty = BindableProperty.Create(nameof(ShadowYOffset), typeof(float),  typeof(MaterialFrame), 2f, BindingMode.TwoWay);
        public static Xamarin.Forms.BindableProperty ShadowOpacityProperty = BindableProperty.Create(nameof(ShadowOpacity), typeof(float),  typeof(MaterialFrame), 0.5f, BindingMode.TwoWay);
        
        #endregion
        
        #region Properties
        
        public float ShadowRadius
        {
            get => (float) GetValue(ShadowRadiusProperty);
            set
            {
                // Exact float comparison: any difference, however small, counts as a change and is
                // stored.
                if (ShadowRadius == value)
                {
                    return;
                }
                
                SetValue(ShadowRadiusProperty, value);
                OnPropertyChanged();
            }
        }

        public float ShadowYOffset
        {
            get => (float) GetValue(ShadowYOffsetProperty);
            set
            {
                if (ShadowYOffset == value)
                {
                    return;
                }
                
                SetValue(ShadowYOffsetProperty, value);
                OnPropertyChanged();
            }
        }

        public float ShadowOpacity
        {
            get => (float) GetValue(ShadowOpacityProperty);
            set
            {
                if (ShadowOpacity == value)
                {
                    return;
                }
                
                SetValue(ShadowOpacityProperty, value);
                OnPropertyChanged();
            }
        }
        
        #endregion
    }
}
