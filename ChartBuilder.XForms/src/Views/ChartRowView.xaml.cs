/*
 * Gives a row view three bindable yes/no flags: HasChart defaults to true, while IsAdding and
 * IsAdded default to false, and all three bind one-way. Each property wrapper reads its value
 * through GetValue. When the value changes, the wrapper writes it with SetValue and then calls
 * OnPropertyChanged, which takes the wrapper's own name as the caller.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class ChartRowView
    {
        /// <summary>
        /// Because the default is true, a row counts as having a chart until a binding supplies
        /// false.
        /// </summary>
        public static BindableProperty HasChartProperty =
            BindableProperty.Create(nameof(HasChart), typeof(bool), typeof(ChartRowView), true, BindingMode.OneWay);

        public static BindableProperty IsAddingProperty =
            BindableProperty.Create(nameof(IsAdding), typeof(bool), typeof(ChartRowView), false, BindingMode.OneWay);

        public static BindableProperty IsAddedProperty =
            BindableProperty.Create(nameof(IsAdded), typeof(bool), typeof(ChartRowView), false, BindingMode.OneWay);

        public bool IsAdding
        {
            get => (bool) GetValue(IsAddingProperty);
            set
            {
                // An unchanged value returns early, so neither SetValue nor the change
                // notification runs.
                if (IsAdding == value)
                    return;

                SetValue(IsAddingProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsAdded
        {
            get => (bool) GetValue(IsAddedProperty);
            set
            {
                if (IsAdded == value)
                    return;

                SetValue(IsAddedProperty, value);
                OnPropertyChanged();
            }
        }

        public bool HasChart
        {
            get => (bool) GetValue(HasChartProperty);
            set
            {
                if (HasChart == value)
                    return;

                SetValue(HasChartProperty, value);
                OnPropertyChanged();
            }
        }

        public ChartRowView()
        {
            // Builds the child elements declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
