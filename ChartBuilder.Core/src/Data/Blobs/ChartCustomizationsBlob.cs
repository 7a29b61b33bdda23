/*
 * Stores ChartCustomizations as one serialized row keyed by its type name.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data.Blobs
{
    public class ChartCustomizationsBlob : ValueBlob<ChartCustomizations>
    {
    }
}
