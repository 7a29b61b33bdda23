/*
 * Theme-picker entry that pairs an ApplicationTheme value with the title and selection state kept
 * by SelectableOption.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.ViewModels.SelectionOptions;

namespace ChartBuilder.XForms.ViewModels
{
    public class AppThemeMenuOption : SelectableOption
    {
        public AppThemeMenuOption(ApplicationTheme theme, string title, bool isSelected) : base(title, null, isSelected)
        {            
            Theme = theme;
        }
        
        public ApplicationTheme Theme { get; }
    }
}
