/*
 * Starts App Center with the services picked by flag and keeps its user ID in step with the
 * current account. Analytics and crash reporting are passed to AppCenter.Start. Distribution only
 * logs a warning and starts nothing. SetAppCenterUserIDAsync resolves the account provider from
 * the default SimpleIoc container, so the provider must be registered there before it is called.
 */
using ChartBuilder.Core.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Validation;

namespace ChartBuilder.Core.Logging
{
    public class AppCenterManager : IAppCenterManager
    {
        public void Start(AppCenterServiceFlags services, string appSecret)
        {
            // A null secret throws before anything starts. With no supported flag set, Start still
            // runs with an empty service list.
            Requires.NotNull(appSecret, nameof(appSecret));
            List<Type> classesToStart = new List<Type>();

            if (services.HasFlag(AppCenterServiceFlags.Analytics))
            {
                classesToStart.Add(typeof(Microsoft.AppCenter.Analytics.Analytics));
            }

            if (services.HasFlag(AppCenterServiceFlags.CrashReporting))
            {
                classesToStart.Add(typeof(Crashes));
            }

            if (services.HasFlag(AppCenterServiceFlags.Distribution))
            {
                App.Logger(this).Warn("App Center Distribute not currently supported");
            }

            AppCenter.Start(appSecret, classesToStart.ToArray());
        }

        public async Task SetAppCenterUserIDAsync()
        {
            var accounts = SimpleIoc.Default.GetInstance<IAccountProvider>();
            // An unauthenticated user is sent as an empty string rather than skipped.
            var userID = accounts.IsAuthenticated ? accounts.CurrentAccount.UserID.ToString() : string.Empty;

            // If App Center is not enabled, don't even attempt to set the user ID
            // App Center will complain in logs if you do this
            if (await AppCenter.IsEnabledAsync())
                AppCenter.SetUserId(userID);
        }
    }
}
