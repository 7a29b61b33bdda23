/*
 * Backs a compiled XAML row view with a bindable Text property, skipping the store when the new
 * string equals the current one.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceTimeRowView
    {
        public ServiceTimeRowView() => InitializeComponent();

        #region Bindable Properties

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text),
            typeof(string), typeof(ServiceTimeRowView));

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set
            {
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // identical or null-to-null assignments return here without a change notification.
                if (string.Equals(Text, value))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        #endregion
    }
}
