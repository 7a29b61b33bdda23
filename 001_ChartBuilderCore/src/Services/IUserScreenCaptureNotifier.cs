using ChartBuilder.Core.Interfaces;
using System;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Messages;

namespace ChartBuilder.Core.Services
{
    public interface IUserScreenCaptureNotifier
    {
        Task NotifyUserOfScreenCaptureAsync(Chart chart, ScreenCaptureType screenCaptureType);
    }
}
