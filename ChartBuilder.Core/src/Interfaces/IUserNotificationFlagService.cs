/*
 * Reads and writes a boolean flag per UserNotification and NotificationContext, with User as the
 * default context; setting a flag can carry an optional TimeSpan expiry, null by default.
 */
using ChartBuilder.Core.Enum;

using System;

namespace ChartBuilder.Core.Interfaces
{
	public interface IUserNotificationFlagService
	{
		System.Threading.Tasks.Task<bool> HasShownNotificationAsync (UserNotification notification, NotificationContext context = NotificationContext.User);
		System.Threading.Tasks.Task SetFlagForNotificationAsync (UserNotification notification, bool value, TimeSpan? expiry = null, NotificationContext context = NotificationContext.User);
	}
}
