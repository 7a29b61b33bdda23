/*
 * Song lifecycle states with explicit values; Disabled is negative one, so the zero default is
 * Production.
 */
using System;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Enum
{
    public enum SongStatus
    {
        Disabled = -1,
        Production = 0,
        Released = 1,
        NewPurchasesDisabled = 2,
        ContentHoldback = 3,
        Customized = 4,
        Placeholder = 5,
        RemoteOnly = 6
    }
}
