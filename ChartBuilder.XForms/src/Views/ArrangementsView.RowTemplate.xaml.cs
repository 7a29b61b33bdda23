/*
 * Builds the arrangement list's row template, where each row gets a themed background, a tap
 * command taken from the arrangements view's binding context, and a Tapped handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;

namespace ChartBuilder.XForms.Views
{
    public partial class ArrangementsView : Grid
    {
        private DataTemplate CreateArrangementRowTemplate()
        {
            // The factory runs once for each row created, so every row gets its own view and its
            // own handler subscription.
            return new DataTemplate(() =>
            {
                var rowView = new UneditableItemRowView();
                rowView.SetDynamicResource(BackgroundColorProperty, "MenuBackgroundColor");
                // The source is _arrangementsView rather than the row's own item, so the path goes
                // through its BindingContext.
                rowView.SetBinding(TapCommandContentView.TapCommandProperty,
                    new Binding("BindingContext.SelectArrangementCommand", source: _arrangementsView));
                rowView.Tapped += UnEditableArrangementsRowView_Tapped;
                return rowView;
            });
        }
    }
}
