/*
 * Collects the current user, organization, subscription and device details and renders them as a
 * plain-text diagnostic block. AsContextString shows each subscription's expiry date only when
 * that subscription is active. It has two forms. The help form drops the time stamp and uses the
 * full chart customization summary. The log form adds a time stamp and uses the short summary.
 */
using ChartBuilder.Core.Enum;
using System;

namespace ChartBuilder.Core.Domain
{
    public class ApplicationState
    {
        // the current online user ID
        public int UserID { get; set; }
        // the current online user access ID
        public int UserAccessID { get; set; }
        // the currently selected organization the user is using
        public int OrganizationID { get; set; }

        public UserRole Role { get; set; }

        public bool HasChartbuilderSubscription { get; set; }

        public DateTime ChartBuilderSubscriptionExpiry { get; set; }

        public bool HasChartbuilderContentSubscription { get; set; }

        public DateTime ChartbuilderContentSubscriptionExpiry { get; set; }

        public bool HasChartProSubscription { get; set; }

        public bool HasRehearsalMixSubscription { get; set; }

        public DateTime RehearsalMixSubscriptionExpiry { get; set; }

        public bool HasIndividualSubscription { get; set; }

        public DateTime IndividualSubscriptionExpiry { get; set; }

        public bool HasCloudSubscription { get; set; }

        public CloudType CloudType { get; set; }

        public DateTime CloudSubscriptionExpiry { get; set; }

        public string DeviceLanguage { get; set; }

        public string Build { get; set; }

        public string DeviceModel { get; set; }

        public DeviceIdiom DeviceIdiom { get; set; }

        public SystemInfo DeviceInfo { get; set; }

        public bool IsInternalUser { get; set; }

        public ChartCustomizations ChartCustomizations { get; set; }
        
        public string NavigationDeviceName { get; set; }

        public string AdditionalContext { get; set; }

        public string DeviceRegion { get; set; }

        public string APIEnvironment { get; set; }

        public string AsContextString(bool isHelpContext = false)
        {
            // In help mode this is null, and interpolating null yields no text, so the whole time
            // stamp line is left out; otherwise it gives date, time and UTC offset, ending in a
            // newline.
            var currentTimeForLogs = isHelpContext ? null : $"Time-Stamp: {DateTimeOffset.Now:MM/dd/yy H:mm:ss zzz}\n";
            // Each expiry text exists only when its flag is true; an inactive subscription shows
            // just False and a trailing space, as in "Chartbuilder Subscription: False ".
            var chartBuilderExpiry = HasChartbuilderSubscription ? $"(Expires {ChartBuilderSubscriptionExpiry:MM/dd/yyyy})" : null;
            var chartbuilderContentExpiry = HasChartbuilderContentSubscription ? $"(Expires {ChartbuilderContentSubscriptionExpiry:MM/dd/yyyy})" : null;
            var rehearsalMixExpiry = HasRehearsalMixSubscription ? $"(Expires {RehearsalMixSubscriptionExpiry:MM/dd/yyyy})" : null;
            var individualExpiry = HasIndividualSubscription ? $"(Expires {IndividualSubscriptionExpiry:MM/dd/yyyy})" : null;
            // The cloud line also puts the CloudType in brackets ahead of the expiry date.
            var cloudexpiry = HasCloudSubscription ? $"[{CloudType}] (Expires {CloudSubscriptionExpiry:MM/dd/yyyy})" : null;
            // The null-conditional calls leave the customization line empty when
            // ChartCustomizations is null.
            var chartCustomizations = isHelpContext ? ChartCustomizations?.AsSummary() : ChartCustomizations?.AsShortSummary();

            // DeviceInfo is read without a null check, so it must be set before calling.
            // AdditionalContext comes first, followed by a blank line and the section header. A
            // UserAccessID of zero is shown as N/A.
            var appStateAsString = $"{AdditionalContext}" +  
                                    $"\n\nDevice Diagnostic Information \n------------------------\n" +
                                    $"{currentTimeForLogs}" +
                                    $"Language: {DeviceLanguage}\n" +
                                    $"Culture/Region: {DeviceRegion}\n" +
                                    $"Organization: {OrganizationID}\n" +
                                    $"UserID: {UserID}\n" +
                                    $"UserAccessID: {(UserAccessID == 0 ? "N/A" : UserAccessID.ToString())}\n" +
                                    $"Role: {Role}\n" +
                                    $"Chartbuilder Subscription: {HasChartbuilderSubscription} {chartBuilderExpiry}\n" +
                                    $"Content Subscription: {HasChartbuilderContentSubscription} {chartbuilderContentExpiry}\n" +
                                    $"Individual Subscription: {HasIndividualSubscription} {individualExpiry}\n" +
                                    $"RehearsalMix Subscription: {HasRehearsalMixSubscription} {rehearsalMixExpiry}\n" +
                                    $"Cloud Subscription: {HasCloudSubscription} {cloudexpiry}\n" +
                                    $"OS: {DeviceInfo.OSVersion}\n" +
                                    $"ChartBuilder Version: {DeviceInfo.ApplicationVersion} ({Build})\n" +
                                    $"Device: {DeviceModel}\n" +
                                    $"External Navigation Device: {NavigationDeviceName}\n" +
                                    $"Total Storage: {DeviceInfo.TotalStorage}\n" +
                                    $"Available Storage: {DeviceInfo.AvailableStorage}\n" +
                                    $"Available RAM: {DeviceInfo.TotalRam}\n" +
                                    $"Chart Customizations: {chartCustomizations}\n" +
                                    $"API Environment: {APIEnvironment}\n";

            if (IsInternalUser)
            {
                // The marker is appended after the final newline, so it sits on its own trailing
                // line.
                appStateAsString += " ======== INTERNAL USER ========= ";
            }

            return appStateAsString;
        }
    }
}
