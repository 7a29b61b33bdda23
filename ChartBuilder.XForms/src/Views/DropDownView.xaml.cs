/*
 * Builds the dropdown's item views: each item gets a tappable option view whose taps are forwarded
 * to one shared callback.
 */
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace ChartBuilder.XForms.Views
{
    public class DropDownTemplateSelector : DataTemplateSelector
    {

      
        /// <summary>
        /// Read when a tap happens, not when the template is made, so it can be set later; while
        /// null, taps do nothing.
        /// </summary>
        public Action<object> Tapped;
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item is ignored, so every item gets the same layout, and each call creates a new
            // template.
            return new DataTemplate(() =>
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s,e) =>
                {
                    // Forwards the event sender rather than the bound item.
                    Tapped?.Invoke(s);
                };
                var dropDownOptionView = new DropDownOptionView();
                dropDownOptionView.GestureRecognizers.Add(tapGestureRecognizer);
                return dropDownOptionView;
            });
        }
    }
}
