/*
 * Stores each Arrangement as a serialized row keyed by its integer ID.
 */
using ChartBuilder.Core.Domain.Arrangements;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Data.Blobs
{
    public class ArrangementBlob : IdentityBlob<int, Arrangement>
    {
    }
}
