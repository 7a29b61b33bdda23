/*
 * When a broadcast arrives, applies the device's current language to the app's locale service and
 * announces the change with a LocaleChangedMessage.
 */
using Android.Content;
using ChartBuilder.Core;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.XForms.Messages;
using GalaSoft.MvvmLight.Ioc;
using System.Globalization;

namespace ChartBuilder.XForms.Droid.BroadcastReceivers
{
    public class LocaleBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var locale = SimpleIoc.Default.GetInstance<ILocale>();
            // Only the language code is used, so a regional locale maps to a neutral culture.
            var newCulture = new CultureInfo(Java.Util.Locale.Default.Language);

            App.Logger().Trace("Detected device language change to " + newCulture.Name);

            locale.Set(newCulture);

            App.Messenger.Send(new LocaleChangedMessage());
        }
    }
}
