using System;

namespace ChartBuilder.Core.Enum
{
    public enum ContextType
    {
        User,
        Organization,
        Account,

        /// <summary>
        /// Applies to the app itself, rather than a specific user or organization
        /// i.e. the default metronome settings
        /// </summary>
        Application
    }
}
