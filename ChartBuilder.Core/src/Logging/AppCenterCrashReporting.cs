/*
 * Sends handled errors and crash reports to App Center Crashes, each with one text attachment
 * holding application context followed by the session log. The constructor hooks a send-failure
 * logger and an attachment callback onto the static Crashes class. TrackError tags each error with
 * message, detail, user ID and organization ID and attaches the in-memory session log. The
 * callback used for crash reports reads the persisted session log instead.
 */
using ChartBuilder.Core.Interfaces;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Logging
{
    public class AppCenterCrashReporting : IAppCrashReporting
    {
        private readonly ISessionLog _sessionLogProvider;
        private readonly IApplicationStateProvider _appContext;
        private readonly IAccountProvider _accountProvider;
        /// <summary>
        /// GetErrorAttachments is assigned rather than added to, so each new instance replaces the
        /// callback set by the previous one. The failure handler is added with +=, so every
        /// instance built logs its own warning.
        /// </summary>
        public AppCenterCrashReporting(ISessionLog sessionLogProvider, IApplicationStateProvider appContext, IAccountProvider accountProvider)
        {
            _sessionLogProvider = sessionLogProvider;
            _appContext = appContext;
            _accountProvider = accountProvider;

            Crashes.FailedToSendErrorReport += Crashes_FailedToSendErrorReport;
            Crashes.GetErrorAttachments = AttachContextToCrashReport;
        }

        public Task<bool> IsEnabledAsync()
        {
            return Crashes.IsEnabledAsync();
        }

        public void TrackError(Exception ex, string message, string messageDetail = null)
        {
            // A missing account or organization is reported as 0 rather than left out, so both ID
            // properties are always present.
            var userID = _accountProvider.CurrentAccount?.UserID ?? 0;
            var orgID = _accountProvider.CurrentAccount?.SelectedOrganization?.ID ?? 0;
            var properties = new Dictionary<string, string>
            {
                { "Message", message },
                { "MessageDetail", messageDetail },
                { "UserID", userID.ToString() },
                { "OrganizationID", orgID.ToString() }
            };
            Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] attachments;
            // Null is passed because no ErrorReport exists for a handled error. The two-argument
            // overload is called directly so the in-memory log is used instead of the persisted
            // one.
            var sessionLog = GetInMemorySessionLog();
            attachments = AttachContextToCrashReport(null, sessionLog).ToArray();
            Crashes.TrackError(ex, properties, attachments);
        }

        private void Crashes_FailedToSendErrorReport(object sender, FailedToSendErrorReportEventArgs e)
        {
            // The cast uses as, so a value that is not an Exception gives null and the warning
            // shows an empty message in the brackets.
            var ex = e.Exception as Exception;
            App.Logger(this).Warn("Failed to send crash report for [" + ex?.Message + "]");
        }

        /// <summary>
        /// This is the overload handed to Crashes.GetErrorAttachments. For crash reports it reads
        /// the persisted session log, not the in-memory one.
        /// </summary>
        private IEnumerable<ErrorAttachmentLog> AttachContextToCrashReport(ErrorReport errorReport)
        {
            var sessionLog = GetPersistedSessionLog();

            return AttachContextToCrashReport(errorReport, sessionLog);
        }

        /// <summary>
        /// errorReport is not read. The text is the context string, a blank line, then the session
        /// log, sent as a single attachment named Session_Log.txt.
        /// </summary>
        private IEnumerable<ErrorAttachmentLog> AttachContextToCrashReport(ErrorReport errorReport, string sessionLog)
        {
            var log = BuildAppContext() + Environment.NewLine + Environment.NewLine + sessionLog;

            return new[]
            {
                Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(log, "Session_Log.txt"),
            };
        }

        private string GetPersistedSessionLog()
        {
            // Any exception from the provider becomes placeholder text, so a failing log read
            // still lets the report carry an attachment.
            try
            {
                return _sessionLogProvider.GetPersistedSessionLog();
            }
            catch (Exception ex)
            {
                return "<Error getting session log " + ex.Message + ">";
            }
        }

        private string GetInMemorySessionLog()
        {
            // As with the persisted log, a failure here is turned into text rather than thrown
            // back into TrackError.
            try
            {
                return _sessionLogProvider.GetSessionLogAsString();
            }
            catch (Exception ex)
            {
                return "<Error getting session log " + ex.Message + ">";
            }
        }

        private string BuildAppContext()
        {
            // The fetch runs on the thread pool and the caller blocks for its string. An exception
            // from FetchAsync or AsContextString becomes placeholder text instead of escaping.
            return Task.Run(async () =>
            {
                string tempAppContext = null;
                try
                {
                    // We shouldn't need it that bad, so if we can't get it, we'll show the message below
                    tempAppContext = (await _appContext.FetchAsync(null)).AsContextString(false);
                }
                catch (Exception appEx)
                {
                    tempAppContext = "<Error getting application context info " + appEx.Message + ">";
                }

                return tempAppContext;
            }).GetAwaiter().GetResult(); // AppCenter is not awaiting this callback, so our context doesn't make it in if we don't block
        }
    }
}
