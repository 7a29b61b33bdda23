using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Messages;

namespace ChartBuilder.Core.Services
{
    public interface IUserScreenCaptureNotifier
    {
        Task NotifyUserOfScreenCaptureAsync(Chart chart, ScreenCaptureType screenCaptureType);
    }
}
