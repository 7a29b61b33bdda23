using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows.Input;

using ChartBuilder.XForms.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsMenuView : ContentView
    {
        /// <summary>
        /// Bindable Property for <see cref="Options"/>
        /// </summary>
        public static readonly BindableProperty OptionsProperty =
          BindableProperty.Create(nameof(Options), typeof(IList<ISelectableOption>), typeof(OptionsMenuView), default(System.Collections.Generic.IList<ISelectableOption>), BindingMode.OneWay);

        /// <summary>
        /// Bindable Property for <see cref="PrimaryOption"/>
        /// </summary>
        public static readonly BindableProperty PrimaryOptionProperty =
          BindableProperty.Create(nameof(PrimaryOption), typeof(ISelectableOption), typeof(OptionsMenuView), default(ISelectableOption), BindingMode.OneWay);

        /// <summary>
        /// The <see cref="ICommand"/> used to select an option
        /// </summary>
        public static readonly BindableProperty SelectOptionCommandProperty =
          BindableProperty.Create(nameof(SelectOptionCommand), typeof(ICommand), typeof(OptionsMenuView), default(ICommand), BindingMode.OneWay);

        /// <summary>
        /// Creates a new instance of the <see cref="OptionsMenuView"/>
        /// </summary>
        public OptionsMenuView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The <see cref="ISelectableOption"/> to use for choices
        /// </summary>
        public IList<ISelectableOption> Options
        {
            get { return (IList<ISelectableOption>)GetValue(OptionsProperty); }
            set
            {
                if (object.Equals(Options, value))
                    return;

                SetValue(OptionsProperty, value);
                OnPropertyChanged(nameof(Options));
            }
        }

        /// <summary>
        /// The <see cref="ISelectableOption"/> that is primarily used in combination with this component.  This has a visual distinction
        /// to show that it is related to the menu
        /// </summary>
        public ISelectableOption PrimaryOption
        {
            get { return (ISelectableOption)GetValue(PrimaryOptionProperty); }
            set
            {
                if (object.Equals(PrimaryOption, value))
                    return;

                SetValue(PrimaryOptionProperty, value);
                OnPropertyChanged(nameof(PrimaryOption));
            }
        }

        /// <summary>
        /// The <see cref="ICommand"/> used to select an option
        /// </summary>
        public ICommand SelectOptionCommand
        {
            get { return (ICommand)GetValue(SelectOptionCommandProperty); }
            set
            {
                if (object.Equals(SelectOptionCommand, value))
                    return;

                SetValue(SelectOptionCommandProperty, value);
                OnPropertyChanged(nameof(SelectOptionCommand));
            }
        }

        private void Option_Tapped(object sender, EventArgs e)
        {
            var context = (ISelectableOption)(sender as View).BindingContext;

            SelectOptionCommand?.Execute(context);
        }


    }
}
