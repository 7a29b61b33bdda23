/*
 * Pairs a synced chart annotation with a flag for deletion in the cloud.
 */
namespace ChartBuilder.Core.Domain
{
    public class AnnotationSyncResult
    {
        public ChartAnnotation Annotation { get; set; }
        public bool DeletedInCloud { get; set; }
    }
}
