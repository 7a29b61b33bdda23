using System;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.XForms.Utility
{
	/// <summary>
	/// A section whose circle colour follows the app theme, with a toggle property that makes
	/// bindings re-read that colour.
	/// </summary>
	public class ThemedSection : Section
	{
        public string ThemedCircleColor
        {
            get => ResolveCircleColor();
        }

        private string ResolveCircleColor()
        {
            // Only Dark picks the dark colour; any other theme value gets the light one. An empty
            // result is logged as a warning but still returned.
            var color = FormsApp.CurrentTheme == Core.Enum.ApplicationTheme.Dark ? this.ColorCircleDark : this.ColorCircleLight;
            if(string.IsNullOrEmpty(color))
            {
                App.Logger().Warn($"Not able to resolve section color for {FormsApp.CurrentTheme} theme!");
            }

            return color;
        }

        private bool _outlineColorChangeTrigger;
        public bool OutlineColorChangeTrigger
        {
            get => _outlineColorChangeTrigger;
            set
            {
                if (_outlineColorChangeTrigger == value)
                    return;

                _outlineColorChangeTrigger = value;
                // Flipping the value raises a change for ThemedCircleColor, so bindings fetch the
                // colour again after a theme switch. Setting the same value does nothing.
                OnPropertyChanged(nameof(ThemedCircleColor));
                OnPropertyChanged(nameof(OutlineColorChangeTrigger));
            }
        }
	}
}
