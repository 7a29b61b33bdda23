/*
 * Lists app store billing products and returns a ChartbuilderSubscriptionProduct for a
 * subscription type and its billing info; isPrimarySubscription defaults to false.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;

using System.Collections.Generic;

namespace ChartBuilder.Core.Services
{
	public interface IChartBuilderBillingProductInfoProvider
	{
		List<ChartBuilderBillingProductInfo> GetAppStoreBillingProducts ();
		ChartbuilderSubscriptionProduct GetSubscriptionProduct (ChartBuilderSubscriptionType subscription, ChartBuilderBillingProductInfo billingInfo, bool isPrimarySubscription = false);
	}
}
