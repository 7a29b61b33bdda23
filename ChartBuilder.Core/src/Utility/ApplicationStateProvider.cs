/*
 * Assembles an ApplicationState snapshot from the signed-in account, device and system info,
 * locale, the connected navigation device, saved chart customizations and the API environment.
 * FetchAsync only delegates to the private builder, which reads every account value through
 * null-conditional access with a fallback (0, false, UserRole.None, CloudType.None or
 * DateTime.MinValue), so a snapshot can be produced with no account. The chart customizations
 * lookup is the only awaited step; all other values are gathered before it and assigned after it.
 */
using System;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Services;

namespace ChartBuilder.Core.Utility
{
    public class ApplicationStateProvider : IApplicationStateProvider
    {
        private readonly IAccountProvider _accountProvider;
        private readonly IAccountSettingsService _accountSettingsService;
        private readonly IDevice _device;
        private readonly ISystemInfoProvider _systemInfoProvider;
        private readonly IChartCustomizationsService _chartCustomizationsService;
        private readonly ILocale _locale;
        private readonly INavigationDeviceManager _navigationDeviceManager;
        private readonly IFriendlyDeviceModelNameService _friendlyDeviceNameService;
        private readonly IApiEnvironmentService _apiEnvironmentService;

        public ApplicationStateProvider(IDevice device, IAccountProvider accountProvider, IAccountSettingsService accountSettingsRepository, ISystemInfoProvider systemInfoProvider,
            IChartCustomizationsService chartCustomizationsService, ILocale locale, INavigationDeviceManager navigationDeviceManager, IFriendlyDeviceModelNameService friendlyDeviceNameService, IApiEnvironmentService apiEnvironmentService)
        {
            _systemInfoProvider = systemInfoProvider;
            _accountProvider = accountProvider;
            _accountSettingsService = accountSettingsRepository;
            _device = device;
            _chartCustomizationsService = chartCustomizationsService;
            _locale = locale;
            _navigationDeviceManager = navigationDeviceManager;
            _friendlyDeviceNameService = friendlyDeviceNameService;
            _apiEnvironmentService = apiEnvironmentService;
        }

        /// <summary>
        /// additionalContext defaults to null and is copied unchanged into the snapshot.
        /// </summary>
        public Task<ApplicationState> FetchAsync(string additionalContext = null)
        {
            return FormatApplicationStateReportAsync(additionalContext);
        }

        private async Task<ApplicationState> FormatApplicationStateReportAsync(string additionalContext)
        {
            var receipt = new ApplicationState();

            // Zero stands both for a missing account and for an account without a selected
            // organization.
            var orgId = _accountProvider.CurrentAccount?.SelectedOrganization?.ID ?? 0;

            // If CurrentAccount is null the whole ?. chain short-circuits to null, so
            // SubscriptionState is never touched and ?? yields false.
            var hasRehearsalMix =
                _accountProvider.CurrentAccount?.SubscriptionState.HasActiveSubscription(ChartBuilderSubscriptionType
                    .RehearsalMix) ?? false;

            // Unlike the other expiries, this one is read whenever an account exists, whether or
            // not the RehearsalMix subscription is active; only a missing account gives
            // DateTime.MinValue.
            var rehearsalMixSubscriptionExpiry = _accountProvider.CurrentAccount?.SubscriptionState.RehearsalMixDateExpiration ?? DateTime.MinValue;

            var hasChartBuilder =
                _accountProvider.CurrentAccount?.SubscriptionState.HasActiveSubscription(ChartBuilderSubscriptionType
                                                                                             .ChartBuilderApp) ??
                false;

            // CurrentAccount is dereferenced directly here because hasChartBuilder can only be
            // true when an account was present.
            var chartBuilderSubscriptionExpiry = hasChartBuilder
                ? _accountProvider.CurrentAccount.SubscriptionState.ChartBuilderDateExpiration
                : DateTime.MinValue;

            bool hasChartbuilderContent = _accountProvider.CurrentAccount?.SubscriptionState.HasActiveSubscription(ChartBuilderSubscriptionType.DralalioContent) ?? false;
            var hasChartPro = _accountProvider.CurrentAccount?.SubscriptionState.HasActiveSubscription(ChartBuilderSubscriptionType.ChartPro) ?? false;
            // Content and ChartPro are reported as one flag: either active subscription sets it,
            // and both use DralalioDateInactive as the expiry.
            var hasChartbuilderContentOrChartPro = hasChartbuilderContent || hasChartPro;

            var chartbuilderContentSubscriptionExpiry = hasChartbuilderContentOrChartPro
                ? _accountProvider.CurrentAccount.SubscriptionState.DralalioDateInactive
                : DateTime.MinValue;

            var hasIndividual = _accountProvider.CurrentAccount?.SubscriptionState.HasActiveSubscription(ChartBuilderSubscriptionType.Individual) ?? false;
            var individualSubscriptionExpiry = hasIndividual
                ? _accountProvider.CurrentAccount.SubscriptionState.ChartBuilderIndividualDateInactive
                : DateTime.MinValue;

            var hasCloud = _accountProvider.CurrentAccount?.SubscriptionState.HasActiveSubscription(ChartBuilderSubscriptionType.Cloud) ?? false;
            // The nullable cast lets ?? supply CloudType.None when there is no account; with an
            // account, its CloudType is taken even when hasCloud is false.
            var cloudType = (CloudType?)(_accountProvider.CurrentAccount?.SubscriptionState.CloudType) ?? CloudType.None;
            var cloudSubscriptionExpiry = hasCloud
                ? _accountProvider.CurrentAccount.SubscriptionState.CloudDateExpiration
                : DateTime.MinValue;

            // UserRole.None, like the zero user IDs below, marks a missing account.
            var userRole = _accountProvider.CurrentAccount?.UserRole ?? UserRole.None;

            var userID = _accountProvider.CurrentAccount?.UserID ?? 0;
            var userAccessID = _accountProvider.CurrentAccount?.UserAccessID ?? 0;

            // human-readable english name is most helpful for debugging purposes
            string deviceLanguage = _locale.GetCurrentCultureInfo().EnglishName;
            string deviceRegion = _locale.GetCurrentRegionInfo();

            // The literal "none" is reported when no navigation device is connected.
            var navigationDeviceName = _navigationDeviceManager.ConnectedDevice?.DeviceName ?? "none";

            string deviceModel = _systemInfoProvider.BasicSystemInfo.DeviceModel;
            string friendlyDeviceModelName = _friendlyDeviceNameService.ToFriendlyName(_systemInfoProvider.BasicSystemInfo.DeviceModel);

            // The raw model is appended only when the friendly name differs, e.g. friendly "Model
            // A" for model "M1,2" becomes "Model A [M1,2]"; an unchanged name stays bare.
            if (deviceModel != friendlyDeviceModelName)
            {
                friendlyDeviceModelName += " [" + deviceModel + "]";
            }

            // Account and device values were captured before this await, so they reflect the state
            // at the start of the call.
            var chartCustomizations = await _chartCustomizationsService.GetAsync();

            receipt.AdditionalContext = additionalContext;
            receipt.DeviceLanguage = deviceLanguage;
            receipt.DeviceRegion = deviceRegion;
            receipt.OrganizationID = orgId;
            receipt.UserID = userID;
            receipt.UserAccessID = userAccessID;
            receipt.DeviceInfo = _systemInfoProvider.DeviceInfo;
            receipt.Build = _systemInfoProvider.TokenSystemInfo.Build;
            receipt.DeviceIdiom = _device.Idiom;
            receipt.DeviceModel = friendlyDeviceModelName;
            receipt.IsInternalUser = _accountProvider.CurrentAccount?.IsInternalUser ?? false;
            receipt.NavigationDeviceName = navigationDeviceName;
            receipt.ChartCustomizations = chartCustomizations;

            receipt.HasChartbuilderSubscription = hasChartBuilder;
            receipt.ChartBuilderSubscriptionExpiry = chartBuilderSubscriptionExpiry;

            // The snapshot's content flag carries the combined content-or-ChartPro value, not
            // DralalioContent alone.
            receipt.HasChartbuilderContentSubscription = hasChartbuilderContentOrChartPro;
            receipt.ChartbuilderContentSubscriptionExpiry = chartbuilderContentSubscriptionExpiry;

            receipt.HasRehearsalMixSubscription = hasRehearsalMix;
            receipt.RehearsalMixSubscriptionExpiry = rehearsalMixSubscriptionExpiry;

            receipt.HasIndividualSubscription = hasIndividual;
            receipt.IndividualSubscriptionExpiry = individualSubscriptionExpiry;
            
            receipt.HasCloudSubscription = hasCloud;
            receipt.CloudType = cloudType;
            receipt.CloudSubscriptionExpiry = cloudSubscriptionExpiry;          

            receipt.Role = userRole;

            // Any non-production environment is labelled Staging.
            receipt.APIEnvironment = _apiEnvironmentService.IsProduction ? "Production" : "Staging";

            return receipt;
        }
    }
}
