/*
 * Holds a user's saved annotations for one chart language, with version and sync flags, and
 * projects itself into the lighter AnnotationListItem used for listing.
 */
using System.Collections.Generic;
using ChartBuilder.Core.Annotations;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.Core.Domain
{
    public class ChartAnnotation : IIdentity<int>
    {
        public int ID { get; set; }
        public int ContentID { get; set; }
        public int ChartLanguageID { get; set; }
        public ChartContentType ContentType { get; set; }
        /// <summary>
        /// Initialized here, so a new instance never starts with a null list.
        /// </summary>
        public List<Annotation> Annotations { get; set; } = new List<Annotation>();
        public int Version { get; set; }
        public string Title { get; set; }
        public bool IsNewVersionAvailable { get; set; }
        public bool HasLocalChanges { get; set; }
        public bool IsMigrated { get; set; } //if true, then this object is pending save and delete

        /// <summary>
        /// Carries only ID, Title, Version and the two status flags; the annotations, ContentID and
        /// ContentType are left out of the list item.
        /// </summary>
        public AnnotationListItem AsAnnotationListItem()
        {
            return new AnnotationListItem
            {
                ID = ID,
                Title = Title,
                Version = Version,
                IsNewVersionAvailable = IsNewVersionAvailable,
                HasLocalChanges = HasLocalChanges
            };
        }
    }
}
