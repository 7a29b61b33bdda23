/*
 * Stores each ChartAnnotation as a serialized row keyed by its integer ID.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Data.Blobs
{
    public class ChartAnnotationBlob : IdentityBlob<int, ChartAnnotation>
    {
    }
}
