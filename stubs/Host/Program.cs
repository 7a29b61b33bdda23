// The start of the app on this machine, as 004's MainActivity does it on Android.
namespace ChartBuilder.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HostPlatform.Init();
        }
    }
}
