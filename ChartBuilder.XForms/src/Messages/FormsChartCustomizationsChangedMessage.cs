/*
 * Immutable message carrying chart customizations, the names of the changed properties and a
 * loading-view flag that defaults to true. A null name list is replaced with an empty one, so
 * receivers can iterate it without checking for null.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.XForms.Messages
{
    public class FormsChartCustomizationsChangedMessage
    {
        public FormsChartCustomizationsChangedMessage(ChartCustomizations customizations, List<string> customizationPropertyNames, bool showLoadingView = true)
        {
            CustomizationPropertyNames = customizationPropertyNames ?? new List<string>();
            Customizations = customizations;
            ShowLoadingView = showLoadingView;
        }

        public List<string> CustomizationPropertyNames { get; }

        public ChartCustomizations Customizations { get; }

        public bool ShowLoadingView { get; }
    }
}
