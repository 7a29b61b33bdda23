/*
 * Sends annotation operations (list, fetch, create, update, rename, duplicate, delete) to a remote
 * API as POST requests through an injected processor. Each method first sets the chart language ID
 * to 0 for CloudUpload content. It then builds a request DTO that carries the content type as an
 * int, posts it to a fixed resource, and returns the processor's result unchanged. Most methods
 * also write a trace log line. The only state is the processor reference, so calls can be made in
 * any order.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;

namespace ChartBuilder.Core.API
{
	internal class AnnotationAPI : IAnnotationAPI
	{
		/// <summary>
		/// Every request goes through this processor; it is assigned once in the constructor and
		/// never replaced.
		/// </summary>
		private readonly IApiProcessor _apiProcessor;

		public AnnotationAPI(IApiProcessor apiProcessor)
		{
			_apiProcessor = apiProcessor;
		}

		public async Task<ApiResultDTO> DeleteAnnotationAsync(int annotationID, int contentID, int chartLanguageID,
			WelroDexContentType contentType)
		{
			// Only CloudUpload discards the caller's language: a call with chartLanguageID 3 and
			// CloudUpload sends 0, while any other content type sends 3 unchanged. The same rule
			// repeats in every method below.
			if (contentType == WelroDexContentType.CloudUpload)
			{
				chartLanguageID = 0;
			}

			// The content type travels as its underlying enum integer, not as its name.
			var dto = new AnnotationRequestDTO(annotationID, contentID, chartLanguageID, (int) contentType);
			var response =
				await _apiProcessor.PostAsync<ApiResultDTO, AnnotationRequestDTO>(ApiResourceString.AnnotationDelete,
					dto);
			// The trace runs only after the awaited post returns, so if the post throws, nothing
			// is logged.
			App.Logger().Trace($"Deleted annotation [{annotationID}] via the API");
			return response;
		}

		public async Task<AnnotationResultDTO> GetAnnotationAsync(int annotationID, int contentID, int chartLanguageID,
			WelroDexContentType contentType)
		{
			if (contentType == WelroDexContentType.CloudUpload)
			{
				chartLanguageID = 0;
			}

			var dto = new AnnotationRequestDTO(annotationID, contentID, chartLanguageID, (int) contentType);
			var response =
				await _apiProcessor.PostAsync<AnnotationResultDTO, AnnotationRequestDTO>(
					ApiResourceString.AnnotationDetails, dto);
			App.Logger().Trace($"Fetched annotation [{annotationID}] via the API");
			return response;
		}

		public async Task<AnnotationListResultDTO> GetAnnotationsListAsync(int contentID, int chartLanguageID,
			WelroDexContentType contentType)
		{
			if (contentType == WelroDexContentType.CloudUpload)
			{
				chartLanguageID = 0;
			}

			var dto = new AnnotationListRequestDTO(contentID, chartLanguageID, (int) contentType);
			var response =
				await _apiProcessor.PostAsync<AnnotationListResultDTO, AnnotationListRequestDTO>(
					ApiResourceString.AnnotationList, dto);
			// The count is read only for an Authenticated result; any other result type is
			// returned without touching Annotations or logging anything.
			if (response.Type == Enum.ApiResultType.Authenticated)
			{
				App.Logger()
					.Trace($"Fetched {response.Annotations.Count} annotations for chart {contentID} from API");
			}

			return response;
		}

		public async Task<AnnotationResultDTO> UpdateAnnotationAsync(int annotationID, int contentID, int chartLanguageID,
			WelroDexContentType contentType, string title, string annotation)
		{
			if (contentType == WelroDexContentType.CloudUpload)
			{
				chartLanguageID = 0;
			}

			// Title and annotation are copied exactly as given, so nothing here checks or replaces
			// an empty or null value.
			var dto = new AnnotationUpdateRequestDTO(annotationID, contentID, chartLanguageID, (int) contentType)
			{
				Title = title,
				Annotation = annotation
			};
			var response =
				await _apiProcessor.PostAsync<AnnotationResultDTO, AnnotationCreateRequestDTO>(
					ApiResourceString.AnnotationUpdate, dto);
			App.Logger()
				.Trace($"Sent save modified annotation request to the API for chart: {contentID}. Annotation[{title}]");
			return response;
		}

		public async Task<AnnotationResultDTO> CreateAnnotationAsync(int contentID, int chartLanguageID,
			WelroDexContentType contentType, string title, string? annotation = null)
		{
			if (contentType == WelroDexContentType.CloudUpload)
			{
				chartLanguageID = 0;
			}

			// A null annotation becomes an empty string, so the create request never carries a
			// null body, whether or not the caller passes the optional argument.
			var dto = new AnnotationCreateRequestDTO(contentID, chartLanguageID, (int) contentType)
			{
				Title = title,
				Annotation = annotation ?? string.Empty
			};
			var response =
				await _apiProcessor.PostAsync<AnnotationResultDTO, AnnotationCreateRequestDTO>(
					ApiResourceString.AnnotationCreate, dto);
			App.Logger()
				.Trace($"Sent create annotation request to the API for chart: {contentID}. Annotation[{title}]");
			return response;
		}

		public async Task<AnnotationResultDTO> RenameAnnotationAsync(int annotationID, int contentID, int chartLanguageID,
			WelroDexContentType contentType, string title)
		{
			if (contentType == WelroDexContentType.CloudUpload)
			{
				chartLanguageID = 0;
			}

			// Rename passes the new title through the constructor and sets no annotation text.
			var dto = new AnnotationRenameRequestDTO(annotationID, contentID, chartLanguageID, (int) contentType, title);
			var response =
				await _apiProcessor.PostAsync<AnnotationResultDTO, AnnotationRenameRequestDTO>(
					ApiResourceString.AnnotationRename, dto);
			App.Logger()
				.Trace($"Sent rename annotation request to the API for chart{contentID}. Annotation[{title}]");
			return response;
		}

		public async Task<AnnotationResultDTO> DuplicateAnnotationAsync(int annotationID, int contentID, int chartLanguageID,
			WelroDexContentType contentType, string? title = null, string? annotation = null)
		{
			if (contentType == WelroDexContentType.CloudUpload)
			{
				chartLanguageID = 0;
			}

			// Only the annotation gets a default: a null title stays null in the duplicate
			// request, while a null annotation becomes an empty string.
			var dto = new AnnotationDuplicateRequestDTO(annotationID, contentID, chartLanguageID, (int) contentType)
			{
				Title = title,
				Annotation = annotation ?? string.Empty
			};
			var response =
				await _apiProcessor.PostAsync<AnnotationResultDTO, AnnotationDuplicateRequestDTO>(
					ApiResourceString.AnnotationDuplicate, dto);
			// The logged title is the one passed in, so it prints empty brackets when the title is
			// null.
			App.Logger()
				.Trace($"Sent duplicate annotation request to the API for chart: {contentID}. Annotation[{title}]");
			return response;
		}
	}
}
