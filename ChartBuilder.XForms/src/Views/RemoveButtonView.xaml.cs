/*
 * Defines a reusable remove-button view built on a Grid, exposing a color, a command and a command
 * parameter as bindable properties that its XAML markup can bind to. Each property setter skips
 * unchanged values before storing and raising a change notification.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoveButtonView : Grid
    {
        /// <summary>
        /// The default color is read once, when the type is first initialized, so an application
        /// with a "Red" resource must exist before this view is first used.
        /// </summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(RemoveButtonView), (Color) Application.Current.Resources["Red"], BindingMode.OneWay);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RemoveButtonView), null, BindingMode.OneWay);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RemoveButtonView), null, BindingMode.OneWay);

        public Color Color
        {
            get => (Color) GetValue(ColorProperty);
            set
            {
                if (Color == value)
                    return;

                SetValue(ColorProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set 
            {
                // The static Equals handles a null current or new command without throwing.
                if (Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value))
                    return;

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        public RemoveButtonView()
        {
            // Loads the compiled XAML markup and its child elements.
            InitializeComponent();
        }
    }
}
