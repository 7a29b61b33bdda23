/*
 * Maps ChartSettings to one serialized row keyed by its type name, with the same layout as the
 * other value blobs.
 */
using ChartBuilder.Core.Domain;
using System;

namespace ChartBuilder.Core.Data.Blobs
{
    [Obsolete("This type has been superseded by ChartCustomizationsBlob, but needs to stick around to handle old versions that still have this type serialized on their devices")]
    public class ChartSettingsBlob
        : ValueBlob<ChartSettings>
    {
    }
}
