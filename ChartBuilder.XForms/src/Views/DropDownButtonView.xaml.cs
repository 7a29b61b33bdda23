/*
 * Code-behind for a compiled XAML content view that exposes four bindable properties: whether
 * options are showing, the selected option, a font size and a placeholder text. The first two
 * default to two-way binding, so changes made by the view flow back to a bound source.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropDownButtonView : ContentView
    {
        public DropDownButtonView()
        {
            // Loads the compiled XAML markup, which must happen before any element it declares is
            // used.
            InitializeComponent();
        }

        /// <summary>
        /// Two-way by default, so opening or closing the options inside the view updates the bound
        /// source property.
        /// </summary>
        public static BindableProperty IsShowingOptionsProperty = BindableProperty.Create(
            propertyName: "IsShowingOptions",
            returnType: typeof(bool),
            declaringType: typeof(DropDownButtonView),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null);

        public static BindableProperty SelectedOptionProperty = BindableProperty.Create(
            propertyName: "SelectedOption",
            returnType: typeof(Controls.ISelectableOption),
            declaringType: typeof(DropDownButtonView),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null,
            coerceValue: null,
            defaultValueCreator: null);

        public bool IsShowingOptions
        {
            get => (bool)GetValue(IsShowingOptionsProperty);
            set
            {
                // Returns early when the value is unchanged, so nothing is stored and no
                // notification is raised. Bindings call SetValue directly and never pass through
                // this check.
                if (IsShowingOptions == (bool)value)
                    return;

                SetValue(IsShowingOptionsProperty, value);
                OnPropertyChanged(nameof(IsShowingOptions));
            }
        }

        public Controls.ISelectableOption SelectedOption
        {
            get => (Controls.ISelectableOption)GetValue(SelectedOptionProperty);
            set
            {
                // The static object.Equals treats two nulls as equal, so clearing an already empty
                // selection stops here.
                if (Equals(SelectedOption, value))
                    return;

                SetValue(SelectedOptionProperty, value);
                OnPropertyChanged(nameof(SelectedOption));
            }
        }

        /// <summary>
        /// Falls back to 16 when no value has been set.
        /// </summary>
        public static BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(DropDownButtonView), 16d);

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public static BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(DropDownButtonView));

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }
    }
}
