/*
 * Reports exceptions with a message and optional detail, and says whether reporting is enabled.
 */
using System;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Interfaces
{
    public interface IAppCrashReporting
    {
        Task<bool> IsEnabledAsync();
        void TrackError(Exception ex, string message, string messageDetail = null);
    }
}
