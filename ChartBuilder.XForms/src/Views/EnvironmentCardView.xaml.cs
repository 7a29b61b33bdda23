/*
 * A tappable card view that exposes Name and IsActive as bindable properties and, when tapped,
 * runs the Command from CommandView with its CommandParameter.
 */
using System;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnvironmentCardView : CommandView
    {
        /// <summary>
        /// Registered with no default value or change callback, so the card only learns of changes
        /// through the Name setter or a binding.
        /// </summary>
        public static readonly BindableProperty NameProperty = BindableProperty.Create(
            nameof(Name),
            typeof(string),
            typeof(EnvironmentCardView));

        public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(
            nameof(IsActive),
            typeof(bool),
            typeof(EnvironmentCardView));

        public EnvironmentCardView()
        {
            InitializeComponent();
        }

        public string Name
        {
            get => (string) GetValue(NameProperty);
            set
            {
                // Equal values return early, so setting the same name neither writes the property
                // nor raises a change notification.
                if (Name == value)
                {
                    return;
                }

                SetValue(NameProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsActive
        {
            get => (bool) GetValue(IsActiveProperty);
            set
            {
                if (IsActive == value)
                {
                    return;
                }

                SetValue(IsActiveProperty, value);
                OnPropertyChanged();
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // If no Command is set, a tap does nothing; CanExecute is not consulted before running
            // it.
            this.Command?.Execute(this.CommandParameter);
        }
    }
}
