/*
 * Declares the Android application class, whose handle constructor lets the runtime wrap the
 * Java-created instance.
 */
using System;

using Android.App;
using Android.Runtime;

namespace ChartBuilder.XForms.Droid
{
    [Application(Debuggable = false)]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }
    }
}
