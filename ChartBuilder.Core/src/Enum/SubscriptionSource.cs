/*
 * Where a subscription was bought; the values skip two, so Web is three.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum SubscriptionSource
    {
        Unknown = 0,
        AppStore = 1,
        Web = 3
    }
}
