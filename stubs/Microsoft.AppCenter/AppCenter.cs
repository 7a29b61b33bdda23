// Stand-in for the Microsoft.AppCenter SDK (Analytics, Crashes): nothing is sent anywhere; starts, events and errors are written to the trace log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly List<Type> StartedServices = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            StartedServices.AddRange(services);
            Trace.WriteLine($"AppCenter: started [{string.Join(", ", services.Select(s => s.Name))}]");
        }

        public static Task<bool> IsEnabledAsync() => Task.FromResult(StartedServices.Count > 0);

        public static void SetUserId(string userId) => Trace.WriteLine($"AppCenter: user ID [{userId}]");

        internal static bool IsStarted(Type service) => StartedServices.Contains(service);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static bool _isEnabled = true;

        public static Task<bool> IsEnabledAsync() => Task.FromResult(_isEnabled && AppCenter.IsStarted(typeof(Analytics)));

        public static Task SetEnabledAsync(bool enabled)
        {
            _isEnabled = enabled;
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (_isEnabled && AppCenter.IsStarted(typeof(Analytics)))
            {
                var props = properties == null ? "" : string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
                Trace.WriteLine($"AppCenter Analytics: event [{name}] {props}");
            }
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;

        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        public static Task<bool> IsEnabledAsync() => Task.FromResult(AppCenter.IsStarted(typeof(Crashes)));

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var props = properties == null ? "" : string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            Trace.WriteLine($"AppCenter Crashes: error [{exception}] {props}");
            foreach (var attachment in attachments)
            {
                Trace.WriteLine($"AppCenter Crashes: attachment {attachment.FileName}{Environment.NewLine}{attachment.Text}");
            }
        }
    }

    public class ErrorReport
    {
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }
        public string Text { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
            => new ErrorAttachmentLog { Text = text, FileName = fileName };
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public object Exception { get; set; }
    }
}
