/*
 * Stores RehearsalMixCustomizations as one serialized row keyed by its type name.
 */
using ChartBuilder.Core.Domain.RehearsalMix;

namespace ChartBuilder.Core.Data.Blobs
{
    public class RehearsalMixCustomizationsBlob : ValueBlob<RehearsalMixCustomizations>
    {
    }
}
