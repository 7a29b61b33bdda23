/*
 * Scope of a notification: a single user or the whole application.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum NotificationContext
    {
        User,
        Application
    }
}
