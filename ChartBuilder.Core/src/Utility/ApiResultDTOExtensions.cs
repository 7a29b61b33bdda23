using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Utility
{
    public static class ApiResultDTOExtensions
    {
        /// <summary>
		/// If this result from the API endpoint requires mobile in-app purchase to complete then answer true
		/// </summary>
        public static bool IsInAppPurchaseRequiredResult(this AuthenticationResultDTO result)
        {
            return result.Type == ApiResultType.NoChartBuilder || (result.Type == ApiResultType.NoDralalioOrChartPro && result.IsAdmin);
        }
    }
}
