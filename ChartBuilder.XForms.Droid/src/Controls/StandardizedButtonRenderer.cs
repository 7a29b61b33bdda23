using System;
using System.Linq;
using Android.Content;
using ChartBuilder.XForms.Controls;
using Xamarin.Forms.Platform.Android;

namespace ChartBuilder.XForms.Droid.Controls
{
	public class StandardizedButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer
	{
		public StandardizedButtonRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			base.OnElementChanged(e);

			var control = Control;
			var button = (StandardizedButton)Element;

			// Set AllCaps to false to avoid the button styling forcing uppercase automatically.
			control.SetAllCaps(false);

			// Android does not have a disabled TextColor, set one.
			// If/when Android buttons get CornerRadius support, this part is where it needs to be set, buttons won't require having a renderer then.

			// The ColorStateList needs 2 states - one when Enabled, and one when Not enabled (Disabled), with defined colors to use in each state.
			int[][] colorStates = new int[][]
			{
				new int[] { global::Android.Resource.Attribute.StateEnabled }, // enabled
				new int[] { -global::Android.Resource.Attribute.StateEnabled }, // disabled
			};

			// Set the colors for the states in the same order as the states were defined - when enabled use the original color, when not enabled use the DisabledTextColor.
			int[] colors = new int[]
			{
				control.TextColors.DefaultColor,
				(int)button.DisabledTextColor.ToAndroid() // Here, using the true button object to be able to get an actual DisabledTextColor value.
				// We can't get the DisabledTextColor through the control, because an additional "disabled field" is only set if the resource defines
				// a disabled color different from the default.
				// https://stackoverflow.com/a/6528165
			};

			// The state lists act like a map - each index corresponds to the same index in the other array(s). So the 'Enabled attribute' at index 0 corresponds to the 'original color' at index 0, and so on.
			var colorStateList = new global::Android.Content.Res.ColorStateList(colorStates, colors);
			control.SetTextColor(colorStateList);
		}
	}
}
