// Stand-in for Xamarin.Essentials' MainThread: the main thread is the SynchronizationContext first seen by a call; with none, work runs inline.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        static SynchronizationContext _context;

        public static void BeginInvokeOnMainThread(Action action)
        {
            var context = _context ?? (_context = SynchronizationContext.Current);

            if (context == null || context == SynchronizationContext.Current)
                action();
            else
                context.Post(_ => action(), null);
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var completion = new TaskCompletionSource<bool>();

            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask();
                    completion.SetResult(true);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });

            return completion.Task;
        }
    }
}
