/*
 * Turns battery broadcast extras into a charge fraction and a charging flag for the status bar
 * service, and skips broadcasts in which neither value has changed.
 */
using Android.Content;
using ChartBuilder.XForms.Droid.Services;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.XForms.Droid.BroadcastReceivers
{
    public class BatteryBroadcastReceiver : BroadcastReceiver
    {
        private int _previousLevel { get; set; }
        private bool _previousCharging { get; set; }
        private readonly IAndroidStatusBarService _statusBarService;

        public BatteryBroadcastReceiver()
        {
            _statusBarService = SimpleIoc.Default.GetInstance<IAndroidStatusBarService>();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var batteryLevel = intent.GetIntExtra("level", -1);
            // Any nonzero plugged value counts as charging, whatever the power source.
            var charging = intent.GetIntExtra("plugged", 0) > 0;

            if (batteryLevel != _previousLevel || charging != _previousCharging)
            {
                _previousLevel = batteryLevel;
                _previousCharging = charging;

                var scale = intent.GetIntExtra("scale", -1);

                // Level divided by scale, so a level of 45 on a scale of 100 gives 0.45.
                var batteryPercentage = batteryLevel / (float)scale;

                _statusBarService.UpdateBattery(batteryPercentage, charging);
            }
        }
    }
}
