/*
 * Announces a chart customization change: it names the changed property and carries the whole
 * customizations object, so receivers can read the new value.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Messages
{
    public class ChartCustomizationsChangedMessage
    {
        public ChartCustomizationsChangedMessage(string customizationPropertyName, ChartCustomizations customizations)
        {
            CustomizationPropertyName = customizationPropertyName;
            Customizations = customizations;
        }

        public string CustomizationPropertyName { get; }
        public ChartCustomizations Customizations { get; }
    }
}
