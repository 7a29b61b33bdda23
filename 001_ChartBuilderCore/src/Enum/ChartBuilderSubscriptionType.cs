using System;

namespace ChartBuilder.Core.Enum
{
    public enum ChartBuilderSubscriptionType
    {
        None=0,
        ChartBuilderApp=1,
        DralalioContent=2,
        ChartPro=3,
        Individual=4,
        RehearsalMix=5,
        Cloud=6,
        ChurchStreamingLicense=7,
        ChartBuilderOrganizationSubscription=8,
        SubscriptionPro=9,
        SubscriptionPlus=10,
        SubscriptionPro_Abroad=11,
        SubscriptionPlus_Abroad=12,
        SubscriptionPro_Content=13,
        SubscriptionPro_Ongoing=14
    }
}
