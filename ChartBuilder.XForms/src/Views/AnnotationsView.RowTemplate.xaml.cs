/*
 * Builds the template for annotation rows, each an uneditable row view with the menu background
 * and a tap command bound to the named view's select-annotation command.
 */
using ChartBuilder.XForms.Controls;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class AnnotationsView : Grid
    {
        private DataTemplate CreateAnnotationRowTemplate()
        {
            // The factory runs once per created row, so each row gets its own binding and Tapped
            // subscription.
            return new DataTemplate(() =>
            {
                var rowView = new UneditableItemRowView();
                rowView.SetDynamicResource(BackgroundColorProperty, "MenuBackgroundColor");
                // The source is the named element, so the command comes from its BindingContext
                // rather than the row's own item.
                rowView.SetBinding(
                    TapCommandContentView.TapCommandProperty,
                    new Binding("BindingContext.SelectAnnotationCommand", source: FindByName("_annotationsView")));
                rowView.Tapped += UnEditableAnnotationRowView_Tapped;
                return rowView;
            });
        }
    }
}
