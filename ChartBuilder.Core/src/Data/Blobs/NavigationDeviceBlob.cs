/*
 * Stores each NavigationDevice as a serialized row keyed by its integer ID.
 */
using ChartBuilder.Core.Domain;


namespace ChartBuilder.Core.Data.Blobs
{
    public class NavigationDeviceBlob : IdentityBlob<int, NavigationDevice>
    {
    }
}
