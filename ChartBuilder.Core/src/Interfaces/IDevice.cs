/*
 * Device facts for shared code: form factor, screen size, clipboard, orientation, blur support,
 * production flag and platform checks, plus dispatch of an action to the main thread.
 */
using System;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Interfaces
{
    public interface IDevice
    {
        DeviceIdiom Idiom { get; }
        Size ScreenDimensions { get; }
        IClipboard Clipboard { get; }
        DeviceOrientation Orientation { get; }
        bool SupportsBlurEffects { get; }
        bool IsRunningInProduction { get; }
        void BeginInvokeOnMainThread(Action action);
        bool IsiOS { get; }
        bool IsAndroid { get; }
    }
}
