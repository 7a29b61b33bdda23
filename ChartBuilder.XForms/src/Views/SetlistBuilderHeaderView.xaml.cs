/*
 * Defines a XAML-compiled Xamarin.Forms header view that exposes a close command and a
 * show-close-button flag as bindable properties, so a host page can set or bind them.
 */
using System.Windows.Input;

namespace ChartBuilder.XForms.Views
{
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetlistBuilderHeaderView : ContentView
    {
        public SetlistBuilderHeaderView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is null, and OneTime mode means a binding sets the command once from its
        /// source and does not follow later changes.
        /// </summary>
        public static BindableProperty CloseCommandProperty = BindableProperty.Create(nameof(CloseCommand), typeof(ICommand),
                typeof(SetlistBuilderHeaderView), null, BindingMode.OneTime);

        public ICommand CloseCommand
        {
            get { return (ICommand)GetValue(CloseCommandProperty); }
            set
            {
                // Returns early when an equal command is assigned, which skips both SetValue and
                // the extra change notification.
                if (Equals(CloseCommand, value)) return;

                SetValue(CloseCommandProperty, value);
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        /// <summary>
        /// The flag reads true unless a host sets it to false, and like CloseCommand it binds once.
        /// </summary>
        public static BindableProperty ShowCloseButtonProperty = BindableProperty.Create(nameof(ShowCloseButton), typeof(bool),
                typeof(SetlistBuilderHeaderView), true, BindingMode.OneTime);

        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set
            {
                if (ShowCloseButton == value) return;

                SetValue(ShowCloseButtonProperty, value);
                OnPropertyChanged(nameof(ShowCloseButton));
            }
        }
    }
}
