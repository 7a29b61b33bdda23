/*
 * Declares async operations on chart annotations, each addressed by content ID, chart language ID
 * and content type: listing local or cloud annotations, and creating, fetching, updating,
 * renaming, duplicating, deleting and syncing one. Results come back as result objects such as
 * AnnotationListResult, AnnotationListItemResult and ChartAnnotationResult rather than raw values.
 */
using ChartBuilder.Core.Annotations;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Enum;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IAnnotationService
	{
		/// <summary>
		/// checkInternetConnection defaults to false; the cloud list call below has no such option.
		/// </summary>
		Task<AnnotationListResult> GetAnnotationListAsync (int contentID, int chartLanguageID, ChartContentType contentType, bool checkInternetConnection = false);
		Task<AnnotationListResult> GetCloudAnnotationListAsync (int contentID, int chartLanguageID, ChartContentType contentType);
		Task<AnnotationListItemResult> CreateAnnotationAsync (int contentID, int chartLanguageID, ChartContentType contentType, string title, List<Annotation> annotations = null);
		/// <summary>
		/// Two update overloads: one takes a whole ChartAnnotation, the other its fields including
		/// version; both take force, false by default.
		/// </summary>
		Task<AnnotationListItemResult> UpdateAnnotationAsync (ChartAnnotation annotation, bool force = false);
		Task<AnnotationListItemResult> UpdateAnnotationAsync (int annotationID, int contentID, int chartLanguageID, ChartContentType contentType, string title, int version, List<Annotation> annotations, bool force = false);
		/// <summary>
		/// Besides the connection check, forceUpdate also defaults to false.
		/// </summary>
		Task<ChartAnnotationResult> GetAnnotationAsync (int annotationID, int contentID, int chartLanguageID, ChartContentType contentType, bool checkInternetConnection = false, bool forceUpdate = false);
		Task<LogicResultBase> DeleteAnnotationAsync (int annotationID, int contentID, int chartLanguageID, ChartContentType contentType);
		/// <summary>
		/// Takes only an annotation ID, unlike DeleteAnnotationAsync, which also needs content,
		/// language and type.
		/// </summary>
		Task DeleteOfflineAnnotationAsync (int annotationID);
		/// <summary>
		/// Sync overloads: one takes an annotation together with a list of cloud items, the other
		/// only the IDs and content type.
		/// </summary>
		Task<AnnotationSyncLogicResult> SyncAnnotation (ChartAnnotation annotation, IEnumerable<AnnotationListItem> cloudAnnotations);
		Task<AnnotationSyncLogicResult> SyncAnnotation (int annotationID, int contentID, int chartLanguageID, ChartContentType contentType);
		Task<AnnotationListItemResult> RenameAnnotationAsync (int annotationID, int contentID, int chartLanguageID, ChartContentType contentType, string title);
		/// <summary>
		/// Title and annotations are optional and default to null.
		/// </summary>
		Task<AnnotationListItemResult> DuplicateAnnotationAsync (int annotationID, int contentID, int chartLanguageID, ChartContentType contentType, string title = null, List<Annotation> annotations = null);
	}
}
