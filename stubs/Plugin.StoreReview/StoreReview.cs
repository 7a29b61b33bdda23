// Stand-in for the Plugin.StoreReview plug-in: there is no app store here, so a review request is only logged.
using System.Diagnostics;
using System.Threading.Tasks;
using Plugin.StoreReview.Abstractions;

namespace Plugin.StoreReview.Abstractions
{
    public interface IStoreReview
    {
        Task RequestReview(bool testMode);
    }
}

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new LoggedStoreReview();
    }

    class LoggedStoreReview : IStoreReview
    {
        public Task RequestReview(bool testMode)
        {
            Trace.WriteLine($"StoreReview: review requested (test mode {testMode})");
            return Task.CompletedTask;
        }
    }
}
