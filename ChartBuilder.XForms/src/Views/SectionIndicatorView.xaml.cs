/*
 * Code-behind for the round section marker declares the bindable properties that the XAML reads
 * back by reference to the view itself. Setting Diameter triggers HandleDiameterChanged, which
 * derives CornerRadius and LoopImageSize from it, so neither needs setting by callers. The
 * single-tap and double-tap recognizers each run their own command with the binding context as
 * parameter, then share OnSectionTapped to raise SectionTapped with the context converted to
 * Section.
 */
using System;
using System.Windows.Input;
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionIndicatorView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand),
                typeof(SectionIndicatorView), null,
                BindingMode.OneWay);

        public static readonly BindableProperty DoubleTapCommandProperty =
            BindableProperty.Create(nameof(DoubleTapCommand), typeof(ICommand),
                typeof(SectionIndicatorView), null,
                BindingMode.OneWay);

        public static readonly BindableProperty ShowRepeatCountProperty =
            BindableProperty.Create(nameof(ShowRepeatCount), typeof(bool),
                typeof(SectionIndicatorView), false,
                BindingMode.OneWay);

        /// <summary>
        /// HandleDiameterChanged is registered as the property-changed callback, so the derived
        /// sizes follow every change of Diameter, whether set in code or through a binding.
        /// </summary>
        public static readonly BindableProperty DiameterProperty =
            BindableProperty.Create(nameof(Diameter), typeof(int),
                typeof(SectionIndicatorView), null,
                BindingMode.OneWay, null, HandleDiameterChanged);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(int), typeof(SectionIndicatorView), null,
                BindingMode.OneWay);

        /// <summary>
        /// Backing fields for the derived sizes; only HandleDiameterChanged writes them, through
        /// the private setters.
        /// </summary>
        private float _cornerRadius;
        private float _loopImageSize;

        public event EventHandler<Section> SectionTapped;

        public SectionIndicatorView()
        {
            InitializeComponent();
        }

        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set
            {
                // The equality guard skips SetValue and the extra PropertyChanged call when the
                // command is unchanged, so listeners are not notified twice.
                if (Equals(Command, value)) return;
                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        public ICommand DoubleTapCommand
        {
            get => (ICommand) GetValue(DoubleTapCommandProperty);
            set
            {
                if (Equals(DoubleTapCommand, value)) return;
                SetValue(DoubleTapCommandProperty, value);
                OnPropertyChanged(nameof(DoubleTapCommand));
            }
        }

        public int Diameter
        {
            get => (int) GetValue(DiameterProperty);
            set
            {
                if (Diameter == value) return;
                SetValue(DiameterProperty, value);
                OnPropertyChanged(nameof(Diameter));
            }
        }

        public int FontSize
        {
            get => (int) GetValue(FontSizeProperty);
            set
            {
                if (FontSize == value) return;
                SetValue(FontSizeProperty, value);
                OnPropertyChanged(nameof(FontSize));
            }
        }

        public bool ShowRepeatCount
        {
            get => (bool) GetValue(ShowRepeatCountProperty);
            set
            {
                if (ShowRepeatCount == value) return;
                SetValue(ShowRepeatCountProperty, value);
                OnPropertyChanged(nameof(ShowRepeatCount));
            }
        }

        /// <summary>
        /// Half the diameter, so the PancakeView's corners meet and it renders as a circle; for
        /// example, a Diameter of 40 gives a radius of 20.
        /// </summary>
        public float CornerRadius
        {
            get => _cornerRadius;
            private set
            {
                if (_cornerRadius == value) return;
                _cornerRadius = value;
                OnPropertyChanged(nameof(CornerRadius));
            }
        }

        /// <summary>
        /// Bound to both the width and height of the loop icon, so the icon stays square at half
        /// the circle's diameter.
        /// </summary>
        public float LoopImageSize
        {
            get => _loopImageSize;
            private set
            {
                if (_loopImageSize == value) return;
                _loopImageSize = value;
                OnPropertyChanged(nameof(LoopImageSize));
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The command gets the binding context, a FormsMeasuredSection according to the XAML
            // data type, as its parameter; the call is skipped when no command is set.
            Command?.Execute(BindingContext);
            OnSectionTapped();
        }

        private void TapGestureRecognizer_DoubleTapped(object sender, EventArgs e)
        {
            // Same pattern as the single tap, but with DoubleTapCommand, and SectionTapped is
            // raised here as well.
            DoubleTapCommand?.Execute(BindingContext);
            OnSectionTapped();
        }

        private void OnSectionTapped()
        {
            // The `as` cast yields null when the binding context is not a FormsMeasuredSection.
            var section = BindingContext as FormsMeasuredSection;
            SectionTapped?.Invoke(this, (Section) section);
        }

        /// <summary>
        /// Integer division runs before the result is stored as a float, so an odd diameter loses
        /// its half: 41 gives 20 for both the radius and the icon size.
        /// </summary>
        private static void HandleDiameterChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SectionIndicatorView) bindable).CornerRadius = (int) newValue / 2;
            ((SectionIndicatorView) bindable).LoopImageSize = (int) newValue / 2;
        }
    }
}
