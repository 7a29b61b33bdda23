using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Utility
{
    /// <summary>
    /// Extension methods for Api result types
    /// </summary>
    public static class ApiResultTypeExtensions
    {
        /// <summary>
        /// Mobile API not-authenticated result types also dictate which chartbuilder subscription type is missing
        /// </summary>
        public static ChartBuilderSubscriptionType AsSubscriptionType(this ApiResultType resultType)
        {
            var subscriptionType = ChartBuilderSubscriptionType.None;

            switch (resultType)
            {
                case ApiResultType.NoDralalioOrChartPro:
                    subscriptionType = ChartBuilderSubscriptionType.ChartPro;
                    break;
                case ApiResultType.NoChartBuilder:
                    subscriptionType = ChartBuilderSubscriptionType.ChartBuilderApp;
                    break;
            }

            return subscriptionType;
        }
    }
}
