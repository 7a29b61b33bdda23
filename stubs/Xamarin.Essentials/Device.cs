// Stand-in for Xamarin.Essentials' DeviceInfo and DeviceDisplay: an Android phone with a 1080x2160 display at density 2.7 (400x800 units).
using System;

namespace Xamarin.Essentials
{
    public enum DevicePlatform
    {
        Unknown,
        Android,
        iOS
    }

    public enum DeviceIdiom
    {
        Unknown,
        Phone,
        Tablet
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static Version Version { get; } = new Version(13, 0);

        public static string VersionString => Version.ToString();

        public static string Model => "Host";

        public static string Name => Environment.MachineName;
    }

    public enum DisplayOrientation
    {
        Portrait,
        Landscape
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public DisplayOrientation Orientation => Width > Height ? DisplayOrientation.Landscape : DisplayOrientation.Portrait;
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2160, 2.7);

        public static bool KeepScreenOn { get; set; }
    }
}
