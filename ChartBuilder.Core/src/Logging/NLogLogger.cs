/*
 * Adapts an NLog logger to the app's ILogger interface, passing each level straight through to
 * NLog. Error and Fatal calls also go to the crash reporter as handled errors. Their string-only
 * overloads wrap the text in a new Exception first. ReportError then lists the format arguments as
 * a separate detail string.
 */
using ChartBuilder.Core.Interfaces;
using Microsoft.AppCenter.Crashes;
using NLog;
using System;
using System.Linq;

namespace ChartBuilder.Core.Logging
{
    // Creating this to avoid
    // NLog depedency in all other libs that use ILogger
    public class NLogLogger : ChartBuilder.Core.Interfaces.ILogger
    {
        private readonly NLog.ILogger _log;
        private readonly IAppCrashReporting _crashReporting;
        private readonly IAppAnalytics _appAnalytics;
        
        public NLogLogger(NLog.ILogger log, IAppCrashReporting crashReporting, IAppAnalytics appAnalytics)
        {
            _log = log;
            _crashReporting = crashReporting;
            _appAnalytics = appAnalytics;
        }

        public void Debug(string text, params object[] args)
        {
            _log.Debug(text, args);
        }

        public void Error(string text, params object[] args)
        {
            _log.Error(text, args);
            // The exception is created but never thrown, so it carries the text as its message
            // with no stack trace of its own.
            Exception ex = new Exception(text);
            ReportError(ex, text, args);
        }

        public void Error(Exception ex, string message, params object[] args)
        {
            _log.Error(ex, message, args);
            ReportError(ex, message, args);
        }

        public void Fatal(string text, params object[] args)
        {
            _log.Fatal(text, args);
            Exception ex = new Exception(text);
            ReportError(ex, text, args);
        }

        public void Fatal(Exception ex, string message, params object[] args)
        {
            _log.Fatal(ex, message, args);
            ReportError(ex, message, args);
        }

        public void Info(string text, params object[] args)
        {
            _log.Info(text, args);
        }

        public void Trace(string text, params object[] args)
        {
            _log.Trace(text, args);
        }

        public void Warn(string text, params object[] args)
        {
            _log.Warn(text, args);
        }

        private void ReportError(Exception ex, string text, params object[] args)
        {
            // The message is sent as the raw format text. The args are not substituted into it but
            // listed in the detail.
            var message = text;
            string messageDetail = null;
            // With no args the detail stays null. Otherwise each arg gets its own line: args (5,
            // null) give "- 5" and "- ", each followed by a newline, because a null arg adds an
            // empty string.
            if (args.Any())
            {
                foreach(var arg in args)
                {
                    messageDetail += "- " + arg?.ToString() + Environment.NewLine;
                }
            }

            _crashReporting.TrackError(ex, message, messageDetail);
        }
    }
}
