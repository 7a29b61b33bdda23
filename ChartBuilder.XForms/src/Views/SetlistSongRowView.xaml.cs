/*
 * A setlist song row that turns taps on the row and on its remove control into bindable commands,
 * passing its own binding context as the parameter. Four bindable properties carry the commands
 * and two flags. On the first size allocation with a positive width, it picks a phone or tablet
 * layout once. The device idiom decides this, but with AutoSize on a non-phone, widths under 500
 * also get the phone layout. That choice sets which label shows, the grid column widths and the
 * label margin.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetlistSongRowView : ContentView
    {
        /// <summary>
        /// Latch that ensures the layout is chosen only once; later size allocations leave it
        /// unchanged.
        /// </summary>
        bool _hasAllocatedSize = false;

        public SetlistSongRowView()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(
                    propertyName: "TapCommand",
                    returnType: typeof(System.Windows.Input.ICommand),
                    declaringType: typeof(SetlistSongRowView));

        public System.Windows.Input.ICommand TapCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(TapCommandProperty);
            set
            {
                // Skips both the set and the extra change notification when the same command is
                // assigned again.
                if (object.Equals(TapCommand, value)) return;
                SetValue(TapCommandProperty, value);
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        public static readonly BindableProperty RemoveCommandProperty =
            BindableProperty.Create(
                    propertyName: "RemoveCommand",
                    returnType: typeof(System.Windows.Input.ICommand),
                    declaringType: typeof(SetlistSongRowView));

        public System.Windows.Input.ICommand RemoveCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(RemoveCommandProperty);
            set
            {
                if (object.Equals(RemoveCommand, value)) return;
                SetValue(RemoveCommandProperty, value);
                OnPropertyChanged(nameof(RemoveCommand));
            }
        }

        public static readonly BindableProperty IsEditingProperty =
            BindableProperty.Create(
                    propertyName: "IsEditing",
                    returnType: typeof(bool),
                    declaringType: typeof(SetlistSongRowView));

        public bool IsEditing
        {
            get => (bool)GetValue(IsEditingProperty);
            set
            {
                if (IsEditing == value) return;
                SetValue(IsEditingProperty, value);
                OnPropertyChanged(nameof(IsEditing));
            }
        }

        public static readonly BindableProperty AutoSizeProperty =
            BindableProperty.Create(
                    propertyName: "AutoSize",
                    returnType: typeof(bool),
                    declaringType: typeof(SetlistSongRowView));

        public bool AutoSize
        {
            get => (bool)GetValue(AutoSizeProperty);
            set
            {
                if (AutoSize == value) return;
                SetValue(AutoSizeProperty, value);
                OnPropertyChanged(nameof(AutoSize));
            }
        }

        private void View_Tapped(object sender, EventArgs e)
        {
            // With no command bound the tap does nothing; the row's BindingContext becomes the
            // command parameter.
            TapCommand?.Execute(BindingContext);
        }

        private void Remove_Tapped(object sender, EventArgs e)
        {
            // Like the tap handler, this passes the row's BindingContext so the command knows
            // which song to remove.
            RemoveCommand?.Execute(BindingContext);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Zero-width allocations don't set the latch, so the choice waits for a real width.
            if (width > 0 && !_hasAllocatedSize)
            {
                _hasAllocatedSize = true;
                bool isPhone = Device.Idiom == TargetIdiom.Phone;

                if (AutoSize && !isPhone)
                {
                    // For example, a tablet with AutoSize and a width of 420 gets the phone
                    // layout, while a width of 600 keeps the tablet one. AutoSize never changes a
                    // phone.
                    isPhone = width < 500;
                }

                _tabletLabel.IsVisible = !isPhone;
                _phoneLabel.IsVisible = isPhone;

                if (isPhone)
                {
                    // The first column takes the remaining space and the second sizes to its
                    // content.
                    _column1.Width = GridLength.Star;
                    _column2.Width = GridLength.Auto;
                    _labelStack.Margin = new Thickness(12, 0, 0, 0);
                }
                else
                {
                    // The columns split the width 65:35, so a 1000-wide grid gives about 650 and
                    // 350 before spacing.
                    _column1.Width = new GridLength(65, GridUnitType.Star);
                    _column2.Width = new GridLength(35, GridUnitType.Star);
                    _labelStack.Margin = new Thickness(18, 0, 0, 0);
                }
            }
        }
    }
}
