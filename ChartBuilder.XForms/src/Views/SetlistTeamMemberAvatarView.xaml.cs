/*
 * Drives a circular avatar view whose size-dependent geometry is exposed as read-only computed
 * properties for its XAML to bind to. Diameter and BorderWidth are the inputs, and every other
 * size derives from them plus a fixed 2-unit spacing. When either input changes, the view raises
 * change notifications for the derived values so bound elements re-read them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetlistTeamMemberAvatarView : ContentView
    {
        #region - Bindable Properties -
        /// <summary>
        /// Values set through bindings or SetValue skip the CLR setter below, so the static changed
        /// callback is what refreshes the derived sizes on that path.
        /// </summary>
        public static BindableProperty DiameterProperty = BindableProperty.Create("Diameter", typeof(double), typeof(SetlistTeamMemberAvatarView), null, BindingMode.TwoWay, null, OnBindablePropertyChanged);

        public double Diameter
        {
            set
            {
                // An equal value returns early, so assigning the same value raises no
                // notifications.
                if (Diameter == value)
                    return;
                SetValue(DiameterProperty, value);
                OnPropertyChanged(nameof(AvatarRadius));
                OnPropertyChanged(nameof(AdminInnerCircleSize));
                OnPropertyChanged(nameof(AdminCircleSize));
                OnPropertyChanged(nameof(AdminCircleRadius));
                OnPropertyChanged(nameof(AdminInnerCircleRadius));
                OnPropertyChanged(nameof(Diameter));

            }
            get => (double)GetValue(DiameterProperty);
        }

        public static BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(double), typeof(SetlistTeamMemberAvatarView), 3D, BindingMode.TwoWay, null, OnBindablePropertyChanged);

        public double BorderWidth
        {
            set
            {
                if (BorderWidth == value)
                    return;
                SetValue(BorderWidthProperty, value);
                // Border width feeds the margin and the outer ring but not the inner circle, so
                // only those dependents are notified here.
                OnPropertyChanged(nameof(AvatarMargin));
                OnPropertyChanged(nameof(AdminCircleSize));
                OnPropertyChanged(nameof(AdminCircleRadius));
                OnPropertyChanged(nameof(AdminBorderThickness));
                OnPropertyChanged(nameof(BorderWidth));
            }
            get => (double)GetValue(BorderWidthProperty);
        }

        public static BindableProperty ShowBorderProperty = BindableProperty.Create("ShowBorder", typeof(bool), typeof(SetlistTeamMemberAvatarView), false, BindingMode.TwoWay, null, OnBindablePropertyChanged);
        public bool ShowBorder
        {
            set
            {
                if (ShowBorder == value)
                    return;
                SetValue(ShowBorderProperty, value);
                OnPropertyChanged(nameof(ShowBorder));
            }
            get => (bool)GetValue(ShowBorderProperty);
        }
        #endregion

        #region - Bindings -
        //Avatar bindings
        public double AvatarRadius => Diameter / 2;
        /// <summary>
        /// Insets the avatar past the border plus the gap; with BorderWidth 3 the margin is 3 + 2 =
        /// 5.
        /// </summary>
        public double AvatarMargin => BorderWidth + AdminBorderSpacing;

        //Admin mode bindings
        public double AdminCircleSize => AdminInnerCircleSize + BorderWidth * 2;
        public double AdminCircleRadius => AdminCircleSize / 2;
        public double AdminBorderSpacing => 2; //the holes we want to see through between the admin circle and the avatar
        /// <summary>
        /// With Diameter 40 and BorderWidth 3, the inner circle is 40 + 4 = 44 (radius 22), the
        /// outer circle is 44 + 6 = 50 (radius 25), and the avatar radius is 20.
        /// </summary>
        public double AdminInnerCircleSize => Diameter + AdminBorderSpacing * 2;
        public double AdminInnerCircleRadius => AdminInnerCircleSize / 2;
        /// <summary>
        /// Uses a uniform thickness on all four sides, equal to the border width.
        /// </summary>
        public Thickness AdminBorderThickness => new Thickness(BorderWidth);
        #endregion

        public SetlistTeamMemberAvatarView()
        {
            InitializeComponent();
        }
        private static void OnBindablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // All three properties share this static callback, so it casts the sender back to this
            // view before refreshing.
            if (bindable is SetlistTeamMemberAvatarView setlistControl)
                setlistControl.UpdateSizeModeProperties();
        }
        /// <summary>
        /// Notifies every derived size and both inputs, whichever property changed; ShowBorder is
        /// left out and only notifies itself from its own setter.
        /// </summary>
        void UpdateSizeModeProperties()
        {
            OnPropertyChanged("AvatarRadius");
            OnPropertyChanged("AvatarMargin");
            OnPropertyChanged("AdminCircleSize");
            OnPropertyChanged("AdminCircleRadius");
            OnPropertyChanged("AdminInnerCircleSize");
            OnPropertyChanged("AdminInnerCircleRadius");
            OnPropertyChanged("Diameter");
            OnPropertyChanged("BorderWidth");
            OnPropertyChanged("AdminBorderThickness");
        }
    }
}
