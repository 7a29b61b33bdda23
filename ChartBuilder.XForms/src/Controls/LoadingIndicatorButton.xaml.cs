/*
 * Shows a pill button that collapses into a circle while IsBusy is true and expands back when it
 * turns false; the markup binds a spinner's IsRunning to IsBusy. Every IsBusy change, from code or
 * from a binding, reaches OnIsBusyChanged, which starts AnimatePillButton. A one-slot semaphore
 * makes overlapping runs wait, so the shrink and grow animations never interleave. The full-size
 * bounds are recorded on the first shrink after the button has been laid out and reused for every
 * later expansion.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ChartBuilder.XForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingIndicatorButton
    {
        #region Fields
        
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(LoadingIndicatorButton), false, BindingMode.TwoWay, propertyChanged: OnIsBusyChanged);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(LoadingIndicatorButton), null, BindingMode.TwoWay);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LoadingIndicatorButton), null, BindingMode.TwoWay);

		private Rectangle? _pillButtonFullSize;
		#endregion
		
		#region Properties
        
        public bool IsBusy
        {
            set
            {
                if (IsBusy == value)
                {
                    return;
                }

                SetValue(IsBusyProperty, value);
                OnPropertyChanged();

            }
            get => (bool) GetValue(IsBusyProperty);
        }

        public string Text
		{
			set
			{ 
                if (string.Equals(Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
            get => (string) GetValue(TextProperty);
		}
		
		public ICommand Command
		{
			set
			{
				if (Equals(Command, value))
				{
					return;
				}

				SetValue(CommandProperty, value);
				OnPropertyChanged();
			}
            get => (ICommand) GetValue(CommandProperty);
		}

		private SemaphoreSlim _animationMutext { get; } = new SemaphoreSlim(1, 1);

		#endregion
		
		#region Constructors
		
		public LoadingIndicatorButton()
		{
			InitializeComponent();
			
		}
		
		#endregion
		
		#region Methods

		private static void OnIsBusyChanged(BindableObject bindable, Object oldValue, Object newValue)
		{
			(bindable as LoadingIndicatorButton)?.AnimatePillButton();
		}
		
		protected async void AnimatePillButton()
        {
	        await _animationMutext.WaitAsync();
	        
	        // IsBusy is read after the wait, so a queued run acts on the current value rather than
	        // the one that started it.
	        if (IsBusy)
            {
                if (!_pillButtonFullSize.HasValue && _button.Bounds.Width > 0 && _button.Bounds.Height > 0)
	                _pillButtonFullSize = _button.Bounds;

                // Centres a circle of diameter 2 × CornerRadius on the old centre. For example, X
                // 20, Width 200 and CornerRadius 22 give newX 98 and width 44, which keeps the
                // centre at 120.
                var newX = _button.Bounds.X + _button.Bounds.Width * 0.5 - _button.CornerRadius;
                // Text is cleared before shrinking. The grow branch restores it only after its 250
                // ms animation finishes.
                _button.Text = String.Empty;
                await _button.LayoutTo(new Rectangle(newX, _button.Y, _button.CornerRadius * 2, _button.CornerRadius * 2), 250, Easing.Linear);
            }
            else if (!_pillButtonFullSize.HasValue)
            {
                _button.Text = Text;
            }
            else
            {
                // Y stays at the current position while X, width and height return to the stored
                // full size.
                await _button.LayoutTo(new Rectangle(_pillButtonFullSize.Value.X, _button.Y, _pillButtonFullSize.Value.Width, _pillButtonFullSize.Value.Height), 250, Easing.Linear);
                _button.Text = Text;
            }
	        
	        _animationMutext.Release();
        }
		
		#endregion
	}
}
