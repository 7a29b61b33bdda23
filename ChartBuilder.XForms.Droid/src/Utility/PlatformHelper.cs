/*
 * Identifies the platform as Android and runs actions on the thread pool; DoEvents is not
 * supported here.
 */
using System;
using System.Threading.Tasks;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;


namespace ChartBuilder.XForms.Droid.Utility
{
    public class PlatformHelper : IPlatform
    {
        public Platform DevicePlatform => Platform.Android;

        public void DoEvents(float durationInSeconds = 0.001F)
        {
            // Every call throws, whatever duration is passed.
            throw new InvalidOperationException("not to be called from android");
        }

        public void RunTask(Action action)
        {
            Task.Run(action);
        }
    }
}
