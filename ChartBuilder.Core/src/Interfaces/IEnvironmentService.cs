/*
 * Supplies local and resource folder paths, the operating system theme and a device ID.
 */
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Interfaces
{
    public interface IEnvironmentService
    {
        string GetLocalFolderPath();
        ApplicationTheme GetOperatingSystemTheme();
        string GetResourceFolderPath();
        string GetDeviceID();
    }
}
