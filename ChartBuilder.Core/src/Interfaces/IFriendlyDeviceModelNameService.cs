/*
 * Maps a device model name to a display-friendly name.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IFriendlyDeviceModelNameService
    {
        string ToFriendlyName(string modelName);
    }
}
