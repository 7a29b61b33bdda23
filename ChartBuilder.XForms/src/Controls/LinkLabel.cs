/*
 * Turns a Label into a tappable link. The constructor attaches a tap recognizer and sets the
 * accent colour and underline. Each tap first raises LinkTapped, then executes LinkCommand with
 * LinkCommandParameter; either one may be left unset because both are null-checked.
 */
using System;
using System.Windows.Input;
using ChartBuilder.XForms.Utility;
using Xamarin.Forms;


namespace ChartBuilder.XForms.Controls
{
	public class LinkLabel : Label
	{
		#region Fields
		
		public static readonly BindableProperty LinkCommandProperty = BindableProperty.Create(nameof(LinkCommand), typeof(ICommand), typeof(LinkLabel), null, BindingMode.TwoWay);
		public static readonly BindableProperty LinkCommandParameterProperty = BindableProperty.Create(nameof(LinkCommandParameter), typeof(object), typeof(LinkLabel), null, BindingMode.TwoWay);

		#endregion
		
		#region Events

		public event EventHandler<EventArgs> LinkTapped;
		
		#endregion
		
		#region Properties

		public ICommand LinkCommand
		{
			get => (ICommand) GetValue(LinkCommandProperty);
			// Bindings write through SetValue directly, so this equality guard and the extra
			// change notification apply only when code assigns the property.
			set
			{
				if (Equals(LinkCommand, value))
				{
					return;
				}

				SetValue(LinkCommandProperty, value);
				OnPropertyChanged(nameof(LinkCommand));
			}
		}
		
		public object LinkCommandParameter
		{
			get => GetValue(LinkCommandParameterProperty);
			set 
			{
				if (Equals(LinkCommandParameter, value))
				{
					return;
				}

				SetValue(LinkCommandParameterProperty, value);
				OnPropertyChanged(nameof(LinkCommandParameter));
			}
		}

		#endregion
		
		#region Constructors
		
		public LinkLabel()
		{
			TapGestureRecognizer tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += TapGesture_Tapped;
			
			GestureRecognizers.Add(tapGesture);

			// Attributes set in markup are applied after the constructor runs, so they replace
			// these defaults.
			TextColor = ColorUtility.GetFromResource("AccentColor");
			TextDecorations = TextDecorations.Underline;
		}
		
		#endregion

		#region Methods
		
		private void TapGesture_Tapped(object sender, EventArgs e)
		{
			// Subscribers run before the command, and CanExecute is not consulted here.
			LinkTapped?.Invoke(this, e);
			LinkCommand?.Execute(LinkCommandParameter);
		}

		#endregion
	}
}
