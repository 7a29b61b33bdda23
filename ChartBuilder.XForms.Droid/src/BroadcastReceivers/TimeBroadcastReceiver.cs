/*
 * Asks the status bar service to refresh its time on every broadcast, ignoring the intent's
 * contents.
 */
using Android.Content;
using ChartBuilder.XForms.Droid.Services;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.XForms.Droid.BroadcastReceivers
{
    public class TimeBroadcastReceiver : BroadcastReceiver
    {
        private readonly IAndroidStatusBarService _statusBarService;

        public TimeBroadcastReceiver()
        {
            _statusBarService = SimpleIoc.Default.GetInstance<IAndroidStatusBarService>();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _statusBarService.UpdateTime();
        }
    }
}
