/*
 * Supplies Android billing product info through the shared base class, which gets the account
 * provider; the app store product list here is always a new empty list.
 */
using System.Collections.Generic;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;

namespace ChartBuilder.XForms.Droid.Services
{
    public class ChartBuilderBillingProductInfoProvider : ChartBuilderBillingProductInfoProviderBase, IChartBuilderBillingProductInfoProvider
    {
        public ChartBuilderBillingProductInfoProvider(IAccountProvider accountProvider) : base(accountProvider)
        {
        }

        public override List<ChartBuilderBillingProductInfo> GetAppStoreBillingProducts() => new List<ChartBuilderBillingProductInfo>();
    }
}
