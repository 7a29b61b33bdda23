/*
 * Main menu tabs, with NotSet as the zero default before any named tab.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum MenuTab
    {
        NotSet,
        Songs,
        Setlists,
        Account
    }
}
