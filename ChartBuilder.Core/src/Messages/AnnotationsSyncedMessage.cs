/*
 * Lists the IDs of annotations that were synced, stored exactly as passed.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Messages
{
    public class AnnotationsSyncedMessage
    {
        public AnnotationsSyncedMessage(IEnumerable<int> idsSynced)
        {
            SyncedAnnotationIDs = idsSynced;
        }

        public IEnumerable<int> SyncedAnnotationIDs { get; }
    }
}
