/*
 * Tells the Android autofill framework that the current form is finished so entered values can be
 * saved. It does nothing below API 26, where AutofillManager does not exist, or when the current
 * activity is not an AppCompatActivity.
 */
using Android.OS;
using Android.Runtime;
using Android.Views.Autofill;
using AndroidX.AppCompat.App;
using ChartBuilder.XForms.Services;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Droid.Services
{
    public class AndroidAutofillManager : IAutofillManager
    {
        public void Commit()
        {
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                if (Platform.CurrentActivity is AppCompatActivity activity)
                {
                    var afm = (AutofillManager)activity.GetSystemService(Java.Lang.Class.FromType(typeof(AutofillManager)));
                    afm.Commit();
                }
            }
        }
    }
}
