using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System.Runtime.CompilerServices;

namespace ChartBuilder.Core
{
    public static class App
    {
        public static IPlatform Platform => SimpleIoc.Default.GetInstance<IPlatform>();

        public static IAppSettings AppSettings => SimpleIoc.Default.GetInstance<IAppSettings>();

        public static IAppAnalytics Analytics => SimpleIoc.Default.GetInstance<IAppAnalytics>();

        public static IFirstLaunchService FirstLaunch => SimpleIoc.Default.GetInstance<IFirstLaunchService>();

        public static IUserNotifier UserNotifier => SimpleIoc.Default.GetInstance<IUserNotifier>();

        public static IMessenger Messenger => SimpleIoc.Default.GetInstance<IMessenger>();

        public static IConnectivityService Connectivity => SimpleIoc.Default.GetInstance<IConnectivityService>();

        public static IReferenceDataService ReferenceDataService => SimpleIoc.Default.GetInstance<IReferenceDataService>();
        
        public static ILogger Logger(
            [CallerFilePath] string filePath = "",
            [CallerMemberName] string propertyName = "") =>
            SimpleIoc.Default.GetInstance<ILogManager>().GetLog(filePath, propertyName);

        public static ILogger Logger<T>([CallerMemberName] string propertyName = "") =>
            SimpleIoc.Default.GetInstance<ILogManager>().GetLog(typeof(T).Name, propertyName);

        public static ILogger Logger(object caller, [CallerMemberName] string propertyName = "") =>
            SimpleIoc.Default.GetInstance<ILogManager>().GetLog(caller?.GetType().Name ?? "", propertyName);

        public static bool NotifyUserOnApiFailure { get; set; } = true;
        private static readonly object _syncLock = new object();
        private static Setlist _currentSetlist;

        public static Setlist CurrentSetlist
        {
            get
            {
                lock (_syncLock)
                    return _currentSetlist;
            }
            set
            {
                lock (_syncLock)
                {
                    _currentSetlist = value;

                    Messenger.Send(new CurrentSetlistChangedMessage());
                }
            }
        }

        public static void Reauthenticate()
        {
            Messenger.Send(new ReauthenticateMessage());
        }

        public static void ShowInAppPurchase(bool hideSPB = false, bool hideRmix = false, bool showSkipForNow = false)
        {
            Messenger.SendInBackground(new InAppPurchaseRequiredMessage(hideSPB, hideRmix, showSkipForNow));
        }

        public static string ResolveMTBaseAddress()
        {
            var mtAddress = Constants.WebLinks.WELRODEX_DOT_COM;
            switch (ReferenceDataService.GetCurrentLanguage().Item2)
            {
                case "es":
                    mtAddress = Constants.WebLinks.WELRODEX_SECUENCIAS;
                    break;
                case "pt":
                    mtAddress = Constants.WebLinks.WELRODEX_BR;
                    break;
                case "fr":
                    mtAddress = Constants.WebLinks.WELRODEX_FR;
                    break;
            }
            return mtAddress;
        }
    }
}
