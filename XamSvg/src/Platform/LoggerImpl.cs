/*
 * Android logger that writes trace lines under the "svg" tag. The message delegate is evaluated
 * only when both TraceEnabled and the per-call flag are true.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Android.Util;
using Java.Lang;

namespace XamSvg.Platform
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public sealed class LoggerImpl : Shared.ILogger
    {
        [Android.Runtime.Preserve]
        public LoggerImpl()
        {
        }

        public bool TraceEnabled { get; set; }

        public void Trace(Func<string> s, bool traceEnabled = true, string method = null, int lineNumber = 0)
        {
            if ((TraceEnabled & traceEnabled) == true)
            {
                // Compares the current looper with the main looper to label the thread. The
                // timestamp is formatted invariantly to milliseconds.
                var mainThread = global::Android.OS.Looper.MyLooper() == global::Android.OS.Looper.MainLooper;
                var datetime = FormattableString.Invariant($"{DateTime.Now:HH:mm:ss:fff} {(mainThread ? "MainThread" : "WorkerThread")} ");
                Log.Info("svg", $"{datetime} {method}:{lineNumber} {s()}");
            }
        }
    }
}
