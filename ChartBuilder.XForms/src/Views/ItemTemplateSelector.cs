/*
 * Chooses a list item's data template by ID: items with ID zero get the uneditable template, every
 * other item the editable one.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public class ItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EditableTemplate { get; set; }
        public DataTemplate UneditableTemplate { get; set; }
        /// <summary>
        /// The cast throws if the item is not an item option view model.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            =>  ((ViewModels.ItemOptionViewModelBase) item).ID == 0 ? UneditableTemplate : EditableTemplate;
    }
}
