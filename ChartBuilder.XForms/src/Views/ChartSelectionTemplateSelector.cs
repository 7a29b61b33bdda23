/*
 * Chooses dropdown item templates, showing Button-type chart selection options as a message view
 * and leaving every other item to the base selector.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public class ChartSelectionTemplateSelector : DropDownTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A fresh DataTemplate is built on each call rather than reused.
            if (item is ChartSelectionOption option && option.Type == ChartSelectionType.Button) return new DataTemplate(typeof(DropDownMessageView));
            else return base.OnSelectTemplate(item, container);
        }
    }
}
