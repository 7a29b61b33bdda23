/*
 * Device and app description records: TokenSystemInfo holds build and language, BasicSystemInfo
 * adds device name, model and push token, and SystemInfo carries version and storage figures, with
 * AvailableStorageValue as a number beside the text fields.
 */
namespace ChartBuilder.Core.Domain
{
    public class BasicSystemInfo : TokenSystemInfo
    {
        public string DeviceName { get; set; }
        public string DeviceModel { get; set; }
        public string PushToken { get; set; }
    }
    public class TokenSystemInfo
    {
        public string Build { get; set; }
        public string Language { get; set; }
    }

    public class SystemInfo
    {
        public string OSVersion { get; set; }
        public string ApplicationVersion { get; set; }
        public string TotalStorage { get; set; }
        public string AvailableStorage { get; set; }
        public long AvailableStorageValue { get; set; }
        public string TotalRam { get; set; }
    }
}
