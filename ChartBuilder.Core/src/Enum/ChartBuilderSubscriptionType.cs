/*
 * Lists subscription kinds with fixed numbers; None is zero, so a default or unset value reads as
 * None.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum ChartBuilderSubscriptionType
    {
        None=0,
        /// <summary>
        /// Explicit numbers keep each member's value unchanged if members are reordered or
        /// inserted.
        /// </summary>
        ChartBuilderApp=1,
        DralalioContent=2,
        ChartPro=3,
        Individual=4,
        RehearsalMix=5,
        Cloud=6,
        ChurchStreamingLicense=7,
        ChartBuilderOrganizationSubscription=8
    }
}
