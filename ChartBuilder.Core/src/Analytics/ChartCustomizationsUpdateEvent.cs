/*
 * Analytics event sent as "ChartCustomizationsUpdate". Its properties come from calling
 * AsAnalyticsPropertyValueDictionary on the stored customizations each time Properties runs, not
 * at construction.
 */
using System.Collections.Generic;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.Core.Analytics
{
  public class ChartCustomizationsUpdateEvent : ChartBuilderEvent
  {
    private readonly Domain.ChartCustomizations _chartCustomizations;

    #region Constructors

    public ChartCustomizationsUpdateEvent(Domain.ChartCustomizations customizations)
    {
      _chartCustomizations = customizations;
    }

    #endregion

    #region Overrides

    public override string ID => "ChartCustomizationsUpdate";
    public override Dictionary<string, string> Properties() => _chartCustomizations.AsAnalyticsPropertyValueDictionary();

    #endregion
  }
}
