/*
 * Sign-in outcomes, whose first three members share names and values with ApiResultType's first
 * three.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum AuthenticationResultType
    {
        NotAuthenticated = 0,
        Authenticated = 1,
        OrganizationSelectionRequired = 2,
        SubscriptionPurchaseRequired = 3
    }
}
