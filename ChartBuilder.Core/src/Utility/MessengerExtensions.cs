/*
 * Sends a message from a task started by IPlatform.RunTask, so the caller returns without waiting
 * for recipients. IPlatform is resolved from SimpleIoc on each call, and the token overload
 * reaches only recipients registered with that token.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Utility
{
    public static class MessengerExtensions
    {
        public static void SendInBackground<TMessage>(this IMessenger messenger, TMessage message)
        {
            SimpleIoc.Default.GetInstance<IPlatform>().RunTask(() => { messenger.Send(message); });
        }

        public static void SendInBackground<TMessage>(this IMessenger messenger, TMessage message, object token)
        {
            SimpleIoc.Default.GetInstance<IPlatform>().RunTask(() => { messenger.Send(message, token); });
        }
    }
}
