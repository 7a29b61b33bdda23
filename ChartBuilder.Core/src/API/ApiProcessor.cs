/*
 * Sends form-encoded or JSON posts to a web API, downloads files and byte arrays, and maps every
 * post's outcome to a typed result DTO. The public post methods build a string dictionary from
 * authorization and system-info JSON, or one merged JSON object in PostAsJsonAsync. The private
 * PostAsync overloads encode that payload and send it through a client from the factory, and
 * ProcessResponse turns the response into a TResponse with its Type set. Failed calls are logged,
 * sent to analytics and published through App.Messenger. A NotAuthenticated result from any
 * resource but the authenticate one calls App.Reauthenticate.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Polly;

namespace ChartBuilder.Core.API
{
	public class ApiProcessor : IApiProcessor
	{
		private readonly ISystemInfoProvider _systemInfoProvider;
		private readonly IFactory<HttpClient> _httpClientFactory;
		private readonly IAccountProvider _accountProvider;
		/// <summary>
		/// Used as both the FileStream's internal buffer size and the length of each read chunk in
		/// DownloadFileAsync.
		/// </summary>
		private int _downloadBufferSize { get; } = 4096;

		public ApiProcessor(ISystemInfoProvider systemInfoProvider, IFactory<HttpClient> httpClientFactory,
			IAccountProvider accountProvider)
		{
			_systemInfoProvider = systemInfoProvider;
			_httpClientFactory = httpClientFactory;
			_accountProvider = accountProvider;
		}

		public async Task<TResponse> PostAsync<TResponse, TRequest>(string resource, TRequest body,
			BasicAccountAuthorization accountAuthorization)
			where TResponse : ApiResultDTO, new()
			where TRequest : class
		{
			Dictionary<string, string>? formData = null;
			// With authorization, the form starts as the authorization fields followed by the
			// basic system-info fields. Dictionary.Add throws if both share a key.
			if (accountAuthorization != null)
			{
				string jsonAcctAuth = accountAuthorization.ToJson(true, false);
				string jsonSysInfo = _systemInfoProvider.BasicSystemInfo.ToJson(true, false);
				formData = jsonAcctAuth.FromJson<Dictionary<string, string>>();
				var sysInfo = jsonSysInfo.FromJson<Dictionary<string, string>>().ToList();
				sysInfo.ForEach(x => { formData.Add(x.Key, x.Value); });
			}
			else
			{
				// With no authorization, only the flattened body fields end up in the form.
				formData = new Dictionary<string, string>();
			}

			return await PostAsync<TResponse>(resource, formData, body.ToJson(true, true));
		}

		public Task<TResponse> PostAsJsonAsync<TResponse, TRequest>(string resource, TRequest body,
			bool useAuthToken = true)
			where TResponse : ApiResultDTO, new()
			where TRequest : class
		{
			// Returns a completed NotAuthenticated result without any network call when no token
			// is held. Because the method isn't async, the result is wrapped in Task.FromResult.
			if (useAuthToken)
			{
				if (string.IsNullOrWhiteSpace(_accountProvider.TokenAuth?.Token))
				{
					var authError = new TResponse {Type = ApiResultType.NotAuthenticated};
					return Task.FromResult(authError);
				}
			}

			//The API doesn't include these with body
			var auth = useAuthToken ? _accountProvider.TokenAuth : TokenAccountAuthorization.NoAuth;
			var sysInfo = _systemInfoProvider.TokenSystemInfo;
			// int.Parse throws FormatException for a non-numeric build. This method isn't async,
			// so the exception reaches the caller directly instead of through the returned task.
			var device = new {Build = int.Parse(sysInfo.Build), sysInfo.Language};
			var contractResolver = new CamelCasePropertyNamesContractResolver();

			var authJson = JObject.FromObject(auth, new JsonSerializer() {ContractResolver = contractResolver});
			var deviceJson = JObject.FromObject(device, new JsonSerializer() {ContractResolver = contractResolver});
			var bodyJson = JObject.FromObject(body, new JsonSerializer() {ContractResolver = contractResolver});
			// Merge order matters: device fields and then body fields overwrite same-named auth
			// properties, and arrays are concatenated under the default merge settings. All three
			// objects share camelCase naming, so equal names do clash.
			authJson.Merge(deviceJson);
			authJson.Merge(bodyJson);

			var json = authJson.ToString();
			App.Logger().Trace($"Posting to {resource}");
			var content = new StringContent(json, Encoding.UTF8, "application/json");
			return PostAsync<TResponse>(resource, content);
		}

		public async Task<TResponse> PostAsync<TResponse, TRequest>(string resource, TRequest body, bool useAuthToken = true)
			where TResponse : ApiResultDTO, new()
			where TRequest : class
		{
			Dictionary<string, string>? formData = null;
			// Same flow as the authorization overload, but it uses the token authorization and
			// token system info. It returns NotAuthenticated early when a token is needed but
			// blank.
			if (useAuthToken)
			{
				if (string.IsNullOrWhiteSpace(_accountProvider.TokenAuth?.Token))
				{
					var authError = new TResponse() {Type = ApiResultType.NotAuthenticated};
					return authError;
				}
			}

			var jsonAcctAuth = (useAuthToken ? _accountProvider.TokenAuth : TokenAccountAuthorization.NoAuth).ToJson(true, false);
			var jsonSysInfo = _systemInfoProvider.TokenSystemInfo.ToJson(true, false);

			formData = jsonAcctAuth.FromJson<Dictionary<string, string>>();
			var sysInfo = jsonSysInfo.FromJson<Dictionary<string, string>>().ToList();
			sysInfo.ForEach(x => { formData.Add(x.Key, x.Value); });
			return await PostAsync<TResponse>(resource, formData, body.ToJson(true, true));
		}

		public Task<bool> DownloadFileAsync(string resource, string destination, int progressUpdateFrequency,
			IProgress<double> progress)
		{
			return DownloadFileAsync(resource, destination, CancellationToken.None, progressUpdateFrequency, progress);
		}

		/// <summary>
		/// Returns false on a non-success status, on cancellation, or on any caught exception,
		/// including an OperationCanceledException from ReadAsync. It returns true only when the
		/// stream ends having read at least Content-Length bytes.
		/// </summary>
		public async Task<bool> DownloadFileAsync(string resource, string destination, CancellationToken cancellationToken, int progressUpdateFrequency,
			IProgress<double> progress)
		{
			var success = false;
			Timer timer = null;
			try
			{
				using (var response = await _httpClientFactory.Create().GetAsync(resource,
					HttpCompletionOption.ResponseHeadersRead, cancellationToken))
				{
					if (!response.IsSuccessStatusCode)
					{
						string error = $"API [{response.RequestMessage.RequestUri.AbsolutePath}] failed: [{response.StatusCode}]" +
										":error " + response.ReasonPhrase;
						App.Logger().Error(error);
						return success;
					}

					long totalBytesRead = 0;
					// A missing Content-Length gives 0. That turns progress reporting off and
					// makes any completed read count as success.
					var totalBytes = response.Content.Headers.ContentLength.GetValueOrDefault();

					var reportProgress = progress != null && totalBytes > 0;
					if (reportProgress)
					{
						// The timer fires immediately and then every progressUpdateFrequency
						// milliseconds on a pool thread, reporting the fraction read. For example,
						// 2048 of 8192 bytes reports 0.25.
						timer = new Timer(_ => { progress!.Report((double) totalBytesRead / totalBytes); }, null, 0,
							progressUpdateFrequency);
					}

					using (var contentStream = await response.Content.ReadAsStreamAsync())
					{
						using (Stream fileStream = new FileStream(destination, FileMode.Create, FileAccess.Write,
							FileShare.None, _downloadBufferSize, true))
						{
							var buffer = new byte[_downloadBufferSize];
							var streamEnded = false;
							while (!streamEnded)
							{
								// Breaking here leaves success false even if most of the file has
								// been written.
								if (cancellationToken.IsCancellationRequested)
								{
									break;
								}
							
								var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
								if (bytesRead == 0)
								{
									streamEnded = true;
									// For example, a Content-Length of 10000 with 10000 bytes read
									// gives true, while a stream closing at 9000 gives false.
									success = totalBytesRead >= totalBytes;
									if (reportProgress)
									{
										progress.Report(1d);
									}
								}
								else
								{
									await fileStream.WriteAsync(buffer, 0, bytesRead);
									totalBytesRead += bytesRead;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				App.Logger().Error(ex, "Error downloading file [" + destination + "] from " + resource);
			}
			finally
			{
				// Disposing stops the periodic progress callbacks on every exit path, including
				// the early return for a failed status.
				timer?.Dispose();
			}

			return success;
		}

		/// <summary>
		/// Returns null on any failure, so callers must check the result before use.
		/// </summary>
		public async Task<byte[]> DownloadBytesAsync(string url)
		{
			byte[] bytes = null;
			try
			{
				bytes = await _httpClientFactory.Create().GetByteArrayAsync(url);
			}
			catch (Exception ex)
			{
				App.Logger().Error(ex, "Error downloading bytes from " + url);
			}

			return bytes;
		}

		/// <summary>
		/// Only HttpRequestException is retried. After the last retry fails, that exception
		/// propagates to the caller, and any other exception propagates at once.
		/// </summary>
		public async Task<byte[]> DownloadBytesWithRetryAsync(string url, int numRetries)
		{
			return await AttemptAndRetry(async () =>
			{
				var response = await _httpClientFactory.Create().GetByteArrayAsync(url);
				return response;
			}, numRetries).ConfigureAwait(false);
		}

		private Task<T> AttemptAndRetry<T>(Func<Task<T>> action, int numRetries = 3)
		{
			// to use the delegate overload, which receives the attempt number and should return a TimeSpan, you can supply a static or instance method, lambda, or named delegate reference
			// delegates allow complex strategies that may not translate to a simple function that returns a TimeSpan
			TimeSpan PollyRetryAttempt(int attemptNumber) => TimeSpan.FromSeconds(Math.Pow(2, attemptNumber));

			return Policy
				.Handle<HttpRequestException>()
				.WaitAndRetryAsync(numRetries, PollyRetryAttempt)
				.ExecuteAsync(action);
		}

		/// <summary>
		/// Flattens the body JSON and, except for the Apple receipt resource, adds its fields to
		/// formData with Add, which throws on a key already present. The result is sent
		/// url-encoded. The Apple receipt call instead drops "restricted" and "countryID" from the
		/// form and merges the remaining form JSON with the raw body JSON.
		/// </summary>
		private Task<TResponse> PostAsync<TResponse>(string resource, Dictionary<string, string> formData, string bodyJson)
			where TResponse : ApiResultDTO, new()
		{
			var fields = bodyJson.ToFlattenedDictionary();

			bool isAppleReceiptCall = resource == ApiResourceString.AppleReceipt;

			if (fields != null)
			{
				if (!isAppleReceiptCall)
				{
					//Merge the two together (only for non-apple receipt currently)
					fields.ToList().ForEach(x =>
					{
						formData.Add(x.Key, x.Value);
					});
				}						
			}

			App.Logger().Trace($"Posting to {resource}");

			HttpContent content = null;

			if (isAppleReceiptCall)
			{
				if (formData.ContainsKey("restricted"))
				{
					formData.Remove("restricted");
				}

				if (formData.ContainsKey("countryID"))
				{
					formData.Remove("countryID");
				}

				string jsonString = JsonConvert.SerializeObject(formData).MergeJson(bodyJson);

				App.Logger().Trace("Apple Receipt DTO prepared for " + resource);
				content = new StringContent(jsonString, Encoding.UTF8, "application/json");
			}
			else
			{
				// Keys and values are encoded separately. For example, key "a b" with value "x&y"
				// becomes "a+b=x%26y", and pairs are joined with "&".
				var encodedItems = formData.Select(i => WebUtility.UrlEncode(i.Key) + "=" + WebUtility.UrlEncode(i.Value));
				content = new StringContent(string.Join("&", encodedItems), null, "application/x-www-form-urlencoded");
			}

			return PostAsync<TResponse>(resource, content);
		}

		/// <summary>
		/// The relative resource is resolved against the client's BaseAddress. Only the message's
		/// URI and content are passed on, and disposing the message at the end also disposes the
		/// content.
		/// </summary>
		private async Task<TResponse> PostAsync<TResponse>(string resource, HttpContent content)
			where TResponse : ApiResultDTO, new()
		{
			var uri = new Uri(resource, UriKind.Relative);
			using var requestMessage = new HttpRequestMessage(HttpMethod.Post, uri) { Content = content };

			HttpResponseMessage response = null;
			try
			{
				var client = _httpClientFactory.Create();
				App.Logger().Trace($"Api Base Address {client.BaseAddress}");
				response = await client.PostAsync(requestMessage.RequestUri, requestMessage.Content);
			}
			catch (Exception ex)
			{
				App.Logger().Error(ex, "Exception occurred posting to [" + resource + "]]");
				var authError = new TResponse() {Type = ApiResultType.FatalError, Message = "Client API exception"};
				App.Messenger.Send(new Messages.ApiServiceCallFailedMessage(resource, authError));
				return authError;
			}

			TResponse result;
			using (response)
			{
				result = await ProcessResponse<TResponse>(response);
			}
			if (result.Type != ApiResultType.Authenticated)
			{
				App.Messenger.Send(new Messages.ApiServiceCallFailedMessage(resource, result));
			}

			return result;
		}

		/// <summary>
		/// Maps the response as follows: a non-success status gives ServerError, and 204 gives
		/// Authenticated with NoContent. A body that deserializes to null gives ValidationError,
		/// and a deserialization exception gives FatalError. Otherwise the server's own result is
		/// returned.
		/// </summary>
		private async Task<TResponse> ProcessResponse<TResponse>(HttpResponseMessage response)
			where TResponse : ApiResultDTO, new()
		{
			if (!response.IsSuccessStatusCode)
			{
				string error = $"API [{response.RequestMessage.RequestUri.AbsolutePath}] failed: [{response.StatusCode}]" +
								":error " + response.ReasonPhrase;
				App.Logger().Error(error);
				return new TResponse {Type = ApiResultType.ServerError};
			}

			if (response.StatusCode == HttpStatusCode.NoContent)
			{
				return new TResponse {Type = ApiResultType.Authenticated, ContentState = ApiResultContentState.NoContent};
			}

			string content = await response.Content.ReadAsStringAsync();
			try
			{
				var result = content.FromJson<TResponse>();
				if (result == null)
				{
					App.Logger().Trace("Could not find content for request ");
					return new TResponse()
						{Type = ApiResultType.ValidationError, Message = Resources.AppResources.ApiCallServerFailTitleText};
				}

				// OrganizationSelectionRequired is treated as a normal outcome and isn't logged or
				// sent to analytics.
				if (result.Type != ApiResultType.Authenticated && result.Type != ApiResultType.OrganizationSelectionRequired)
				{
					//Log these to Analytics
					string absolutePath = response.RequestMessage.RequestUri.AbsolutePath;
					string message =
						$"Call to API {absolutePath} failed: [{result.Type}]:[{result.ErrorCode}]:[{result.Message}]";
					LogApiErrorResponseEvent(message, result.Type);

					// A NotAuthenticated from the authenticate resource itself is excluded, so a
					// failed login doesn't trigger another reauthentication.
					if (absolutePath != ApiResourceString.Authenticate && result.Type == ApiResultType.NotAuthenticated)
					{
						App.Reauthenticate();
					}
				}

				return result;
			}
			catch (Exception ex)
			{
				App.Logger().Error(ex,
					"Exception occurred processing response for " + response.RequestMessage.RequestUri.AbsolutePath);
				return new TResponse() {Type = ApiResultType.FatalError};
			}
		}

		/// <summary>
		/// Writes a warning and sends a "ServerResponseErrorResult" analytics event carrying the
		/// result type name and the full message.
		/// </summary>
		private void LogApiErrorResponseEvent(string message, ApiResultType result)
		{
			App.Logger().Warn(message);
			var data = new Dictionary<string, string>
			{
				{"ResultType", result.ToString()},
				{"Message", message}
			};
			App.Analytics.TrackEvent("ServerResponseErrorResult", data);
		}
	}
}
