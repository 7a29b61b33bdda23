/*
 * A Grid-based view that exposes a two-way bindable IsExpanded flag and copies each change of it
 * to the RehearsalMixViewModel set as its binding context, if there is one.
 */
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class RehearsalMixDefaultView : Grid
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(
            nameof(IsExpanded),
            typeof(bool),
            typeof(RehearsalMixDefaultView),
            null,
            BindingMode.TwoWay,
            null,
            IsExpandedPropertyChanged);

        /// <summary>
        /// This runs after the stored value changes. It copies the new value to the view model only
        /// when the binding context is a RehearsalMixViewModel; otherwise the change stays on the
        /// view.
        /// </summary>
        private static void IsExpandedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable.BindingContext is RehearsalMixViewModel viewModel)
            {
                viewModel.IsExpanded = (bool) newValue;
            }
        }

        public bool IsExpanded
        {
            get => (bool) GetValue(IsExpandedProperty);
            set
            {
                // Returning early on an equal value avoids a redundant SetValue and a duplicate
                // PropertyChanged notification.
                if (IsExpanded == value)
                {
                    return;
                }

                SetValue(IsExpandedProperty, value);
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
        
        public RehearsalMixDefaultView()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
            _rehearsalMixSectionsView.Dispose();
        }
    }
}
