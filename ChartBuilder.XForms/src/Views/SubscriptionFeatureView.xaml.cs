/*
 * Backs a feature row whose XAML binds to this view's own Text, DetailText and ImageSource,
 * because the inner Grid takes the view itself as its BindingContext. Each value is a one-way
 * bindable property. The CLR wrappers read and write through GetValue and SetValue, skip unchanged
 * values and raise a change notification after each write.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionFeatureView : ContentView
    {
        #region Bindable Properties
        public static readonly BindableProperty TextProperty = 
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SubscriptionFeatureView), default(string), BindingMode.OneWay);

        public static readonly BindableProperty DetailTextProperty = 
            BindableProperty.Create(nameof(DetailText), typeof(string), typeof(SubscriptionFeatureView), default(string), BindingMode.OneWay);

        /// <summary>
        /// Registered under the name ImageSource, matching the wrapper below and the XAML binding
        /// path.
        /// </summary>
        public static readonly BindableProperty ImageSourceNameProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SubscriptionFeatureView), default(ImageSource), BindingMode.OneWay);
        #endregion

        public SubscriptionFeatureView()
        {
            // Loads the compiled XAML, which creates the bindings to this view's properties.
            InitializeComponent();
        }

        #region Properties

        public string Text {
            get {
                return (string) this.GetValue(TextProperty);
            }
            set {
                // Ordinal comparison, so text that differs only in case still counts as a change.
                if (string.Equals(Text, value, StringComparison.Ordinal)) return;

                this.SetValue(TextProperty, value);
                this.OnPropertyChanged();
            }
        }

        public string DetailText
        {
            get
            {
                return (string)this.GetValue(DetailTextProperty);
            }
            set
            {
                if (string.Equals(DetailText, value, StringComparison.Ordinal)) return;

                this.SetValue(DetailTextProperty, value);
                this.OnPropertyChanged();
            }
        }

        public ImageSource ImageSource {
            get {
                return (ImageSource) this.GetValue(ImageSourceNameProperty);
            }
            set {
                // object.Equals treats two nulls as equal and otherwise defers to the source's own
                // Equals.
                if (object.Equals(ImageSource, value)) return;

                this.SetValue(ImageSourceNameProperty, value);
                this.OnPropertyChanged();
            }
        }
        #endregion
    }
}
