/*
 * Records whether a user notification has been shown, with an optional expiry, in a repository
 * keyed by the notification's numeric enum value and a user or application context.
 * SetFlagForNotificationAsync creates or updates the flag. HasShownNotificationAsync reads it back
 * and treats an expired flag as not shown.
 */
using System;
using System.Threading.Tasks;

using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Services
{
    public class UserNotificationFlagService : IUserNotificationFlagService
    {
        private readonly IUserNotificationFlagRepository _repository;

        public UserNotificationFlagService(IUserNotificationFlagRepository repository)
        {
            _repository = repository;
        }

        public async Task<bool> HasShownNotificationAsync(UserNotification notification, NotificationContext context = NotificationContext.User)
        {
            var hasShownNotification = false;
            int notificationID = (int)notification;
            ContextType type = context == NotificationContext.User ? ContextType.User : ContextType.Application;

            var flag = await _repository.GetAsync(notificationID, type);

            if (flag != null)
            {
                var expiryDate = flag.Expiry;
                // True only while the stored value is true and the local clock is before the
                // expiry; a missing flag also counts as not shown.
                hasShownNotification = flag.Value && DateTime.Now < expiryDate;
            }

            return hasShownNotification;
        }

        public async Task SetFlagForNotificationAsync(UserNotification notification,
                                                      bool value,
                                                      TimeSpan? expiry = null,
                                                      NotificationContext context = NotificationContext.User)
        {
            var notificationID = (int)notification;
            var flag = await _repository.GetAsync(notificationID, context == NotificationContext.User ? ContextType.User : ContextType.Application);

            // Without an expiry the flag never lapses. With seven days passed in, a flag set now
            // reads as shown for seven days and then as not shown, even though Value stays true.
            var expiryDate = expiry != null ? DateTime.Now.Add(expiry.Value) : DateTime.MaxValue; 

            if (flag == null)
            {
                flag = new UserNotificationFlag
                {
                    ID = notificationID,
                    Value = value,
                    Expiry = expiryDate
                };
            }
            else
            {
                flag.Value = value;
                flag.Expiry = expiryDate;
            }

            ContextType type = context == NotificationContext.User ? ContextType.User : ContextType.Application;
            await _repository.SaveAsync(flag, type);
        }
    }
}
