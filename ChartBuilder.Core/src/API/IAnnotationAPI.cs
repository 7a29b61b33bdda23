/*
 * Declares asynchronous calls to list, read, create, update, delete, rename and duplicate
 * annotations. Every call takes the same contentID, chartLanguageID and contentType, plus an
 * annotationID when it acts on one annotation, and returns a task of a result DTO.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Utility;
using Newtonsoft.Json;
using Validation;

namespace ChartBuilder.Core.API
{
    public interface IAnnotationAPI
    {
        Task<AnnotationListResultDTO> GetAnnotationsListAsync (int contentID, int chartLanguageID, WelroDexContentType contentType);

        Task<AnnotationResultDTO> GetAnnotationAsync (int annotationID, int contentID, int chartLanguageID, WelroDexContentType contentType);

        /// <summary>
        /// The annotation body is optional and defaults to null, so a caller can create one with
        /// only a title.
        /// </summary>
        Task<AnnotationResultDTO> CreateAnnotationAsync (int contentID, int chartLanguageID,
                                                         WelroDexContentType contentType, string title, string annotation = null);

        Task<AnnotationResultDTO> UpdateAnnotationAsync (int annotationID, int contentID, int chartLanguageID,
                                                         WelroDexContentType contentType, string title, string annotation);

        Task<ApiResultDTO> DeleteAnnotationAsync (int annotationID, int contentID, int chartLanguageID, WelroDexContentType contentType);

        /// <summary>
        /// Unlike UpdateAnnotationAsync, this takes only a title and no body.
        /// </summary>
        Task<AnnotationResultDTO> RenameAnnotationAsync (int annotationID, int contentID, int chartLanguageID,
                                                         WelroDexContentType contentType, string title);

        /// <summary>
        /// Title and body both default to null, so a caller can ask for a copy by passing only the
        /// identifiers.
        /// </summary>
        Task<AnnotationResultDTO> DuplicateAnnotationAsync (int annotationID, int contentID, int chartLanguageID,
                                                            WelroDexContentType contentType, string title = null, string annotation = null);
    }
}
