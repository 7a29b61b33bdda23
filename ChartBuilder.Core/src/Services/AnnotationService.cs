/*
 * Keeps a user's chart annotations in a local repository and a remote annotation API in step,
 * reading the local copy first and falling back to it when the API fails or the device is offline.
 * A positive ID is one the API assigned; an ID below 1 marks a record that exists only locally,
 * and SaveOffline hands out negative ones. HasLocalChanges flags local edits the API has not
 * accepted, and IsNewVersionAvailable flags a record whose cloud version is newer. Update and sync
 * methods use these flags to decide whether to push or report a conflict. List and update methods
 * rewrite repository records, deleting and re-saving them when a local ID becomes a cloud ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Annotations;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using Newtonsoft.Json;

namespace ChartBuilder.Core.Services
{
    public class AnnotationService : IAnnotationService
    {
        /// <summary>
        /// Remote endpoint for create, read, update, rename, duplicate and delete; each call is
        /// checked for ApiResultType.Authenticated before its data is used.
        /// </summary>
        private readonly IAnnotationAPI _api;
        /// <summary>
        /// Local store for ChartAnnotation records, always used with ContextType.User in this
        /// class.
        /// </summary>
        private readonly IAnnotationRepository _annotationRepository;
        /// <summary>
        /// Turns the annotation payload returned by the API into Annotation objects; only
        /// GetFromApiAsync uses it.
        /// </summary>
        private readonly IDtoParsingService _dtoParsingService;

        public AnnotationService(IAnnotationAPI api, IAnnotationRepository repository, IDtoParsingService dtoParsingService)
        {
            this._api = api;
            this._annotationRepository = repository;
            this._dtoParsingService = dtoParsingService;
        }

        /// <summary>
        /// Tries the API first and keeps a repository copy either way. On success the copy gets the
        /// cloud ID and version, so it has HasLocalChanges false. If the API does not authenticate,
        /// returns ID 0 or throws, the copy gets a new negative ID and the returned item has
        /// HasLocalChanges true. A null annotation list is saved as an empty list.
        /// </summary>
        public async Task<AnnotationListItemResult> CreateAnnotationAsync(int contentID, int chartLanguageID, ChartContentType contentType, string title, List<Annotation> annotations = null)
        {
            App.Logger<AnnotationService>().Trace($"Creating annotation {title}");

            var result = new AnnotationListItemResult();

            if (annotations == null)
            {
                annotations = new List<Annotation>();
            }

            //always create local copy as backup
            try
            {
                var annotationSerialized = JsonConvert.SerializeObject(annotations);

                var createResult = await this._api.CreateAnnotationAsync(contentID, chartLanguageID, contentType.AsWelroDexContentType(), title, annotationSerialized);

                // An ID of 0 or less is treated as a failed create, even when the call
                // authenticated.
                if (createResult.Type == ApiResultType.Authenticated && createResult.AnnotationID > 0)
                {
                    result.Payload = new AnnotationListItem
                    {
                        ID = createResult.AnnotationID,
                        Version = createResult.Version,
                        Title = createResult.Title
                    };

                    // Saved with the content type the API reports, not the contentType argument.
                    await this.SaveOffline(contentID, chartLanguageID, createResult.ChartContentType, createResult.Title, annotations, createResult.AnnotationID, createResult.Version);
                }
                else
                {
                    await SaveLocalChangesOnly();
                }
            }
            catch (Exception e)
            {
                App.Logger<AnnotationService>().Error(e, "Api attempt to create annotation failed");
                await SaveLocalChangesOnly();
            }

            return result;

            // Local function that writes to the enclosing result, so it must run before the return
            // line to have any effect. It saves under a newly generated negative ID.
            async Task SaveLocalChangesOnly()
            {
                var localID = await this.SaveOffline(contentID, chartLanguageID, contentType, title, annotations);

                result.Payload = new AnnotationListItem
                {
                    ID = localID,
                    Title = title,
                    HasLocalChanges = true
                };
            }
        }

        /// <summary>
        /// The local record is removed only after the API confirms the delete, so a failed call
        /// leaves both copies in place and passes the API message on. This method does not catch
        /// exceptions from the API call.
        /// </summary>
        public async Task<LogicResultBase> DeleteAnnotationAsync(int annotationID, int contentID, int chartLanguageID, ChartContentType contentType)
        {
            App.Logger<AnnotationService>().Trace($"Deleting annotation {annotationID}");

            var result = new LogicResultBase();

            var deleteResult = await this._api.DeleteAnnotationAsync(annotationID, contentID, chartLanguageID, contentType.AsWelroDexContentType());

            if (deleteResult.Type == ApiResultType.Authenticated)
            {
                await this._annotationRepository.DeleteAsync(annotationID, ContextType.User);
            }
            else
            {
                result.Fail(deleteResult.Message);
            }

            return result;
        }

        /// <summary>
        /// Removes only the repository copy; the API is not contacted.
        /// </summary>
        public async Task DeleteOfflineAnnotationAsync(int annotationID)
        {
            App.Logger<AnnotationService>().Trace($"Deleting offlince annotation {annotationID}");

            await this._annotationRepository.DeleteAsync(annotationID, ContextType.User);
        }

        /// <summary>
        /// Returns the repository copy when one exists, unless forceUpdate is set; otherwise the
        /// annotation is fetched and stored through GetFromApiAsync. When a local copy is returned
        /// and the device counts as connected, CheckForUpdatesAsync may replace it with the cloud
        /// copy or flag it as outdated.
        /// </summary>
        public async Task<ChartAnnotationResult> GetAnnotationAsync(int annotationID, int contentID, int chartLanguageID, ChartContentType contentType, bool checkInternetConnection, bool forceUpdate = false)
        {
            App.Logger<AnnotationService>().Trace($"Getting offline annotation {annotationID}");

            ChartAnnotationResult result;
            var localAnnotation = await this._annotationRepository.GetAsync(annotationID, ContextType.User);

            if ((localAnnotation == null) || forceUpdate)
            {
                result = await this.GetFromApiAsync(annotationID, contentID, chartLanguageID, contentType);
            }
            else
            {
                result = new ChartAnnotationResult
                {
                    Payload = localAnnotation
                };

                var connected = App.Connectivity.IsConnected;
                // The slower internet probe runs only when the caller asks for it and the platform
                // already reports a connection; otherwise IsConnected alone decides.
                if (connected && checkInternetConnection)
                {
                    connected = await App.Connectivity.HasInternetConnectionAsync();
                }

                if (connected)
                {
                    await this.CheckForUpdatesAsync(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Repository lookup that turns a missing record into a failed result instead of a null
        /// payload.
        /// </summary>
        private async Task<ChartAnnotationResult> GetOfflineAnnotationAsync(int annotationID)
        {
            App.Logger<AnnotationService>().Trace($"Getting offline annotation {annotationID}");

            var result = new ChartAnnotationResult();

            var localAnnotation = await this._annotationRepository.GetAsync(annotationID, ContextType.User);

            if (localAnnotation == null)
            {
                result.Fail($"Offline annotation not found for id {annotationID}");
            }
            else
            {
                result.Payload = localAnnotation;
            }

            return result;
        }

        /// <summary>
        /// Cloud-only list with no local merge. It checks IsConnected but never probes the internet
        /// connection. A null annotation collection from the API gives an empty list, not a
        /// failure.
        /// </summary>
        public async Task<AnnotationListResult> GetCloudAnnotationListAsync(int contentID, int chartLanguageID, ChartContentType contentType)
        {
            App.Logger<AnnotationService>().Trace("Fetching Annotation list from api");

            var result = new AnnotationListResult();

            if (App.Connectivity.IsConnected)
            {
                var cloudResult = await this._api.GetAnnotationsListAsync(contentID, chartLanguageID, contentType.AsWelroDexContentType());

                if (cloudResult.Type == ApiResultType.Authenticated)
                {
                    result.Payload = cloudResult.Annotations?.Select(a => new AnnotationListItem
                    {
                        ID = a.ID,
                        Version = a.Version,
                        Title = a.Title
                    }).ToList() ?? new List<AnnotationListItem>();
                }
                else
                {
                    result.Fail("Fetching annotation list from api failed");
                }
            }
            else
            {
                result.Fail("Not connected");
            }

            return result;
        }

        /// <summary>
        /// Merges the cloud list with migrated local records for the content and language. A local
        /// record with a positive ID that the cloud no longer lists is deleted from the repository.
        /// A local-only record (ID below 1) is kept. A local record the cloud does list replaces
        /// the cloud entry, taking the cloud title and a new-version flag. If the API call fails or
        /// there is no connection, only local records are returned.
        /// </summary>
        public async Task<AnnotationListResult> GetAnnotationListAsync(int contentID, int chartLanguageID, ChartContentType contentType, bool checkInternetConnection)
        {
            App.Logger<AnnotationService>().Trace($"Fetching Annotation list ...");

            var connected = App.Connectivity.IsConnected;
            if (connected && checkInternetConnection)
            {
                connected = await App.Connectivity.HasInternetConnectionAsync();
            }

            var result = new AnnotationListResult();

            if (connected)
            {
                App.Logger<AnnotationService>().Trace("... from api");

                var cloudResult = await this._api.GetAnnotationsListAsync(contentID, chartLanguageID, contentType.AsWelroDexContentType());

                if (cloudResult.Type == ApiResultType.Authenticated)
                {
                    var annotationList = new List<AnnotationListItem>();

                    foreach (var cloudAnnotation in cloudResult.Annotations)
                    {
                        var listItem = new AnnotationListItem
                        {
                            ID = cloudAnnotation.ID,
                            Version = cloudAnnotation.Version,
                            Title = cloudAnnotation.Title
                        };
                        annotationList.Add(listItem);
                    }

                    // Runs only after the cloud list has loaded, so the deletions below happen
                    // only when the cloud answer is known.
                    var localAnnotations = await this.GetMigratedLocalAnnotationsAsync(contentID, chartLanguageID);

                    foreach (var localAnnotation in localAnnotations)
                    {
                        var foundInCloud = annotationList.FirstOrDefault(a => a.ID == localAnnotation.ID);

                        if (foundInCloud == null)
                        {
                            // Example: cloud lists IDs 10 and 7, local holds 7, 4 and -1. Record 4
                            // is deleted locally, -1 is added as a local-only item, and 7 is
                            // merged below.
                            if (localAnnotation.ID > 0)
                            {
                                //deleted in cloud, remove local
                                await this._annotationRepository.DeleteAsync(localAnnotation.ID, ContextType.User);
                            }
                            else
                            {
                                //is local copy - no updated version
                                annotationList.Add(localAnnotation.AsAnnotationListItem());
                            }
                        }
                        else
                        {
                            //compare last versions
                            annotationList.Remove(foundInCloud);

                            // Only the in-memory record changes here; the flag and the title are
                            // not saved to the repository by this method.
                            localAnnotation.IsNewVersionAvailable = foundInCloud.Version > localAnnotation.Version;
                            localAnnotation.Title = foundInCloud.Title;

                            annotationList.Add(localAnnotation.AsAnnotationListItem());
                        }
                    }

                    // Sorting by descending ID puts cloud items, which have positive IDs, first
                    // and local-only negative IDs last. With the example above the order is 10, 7,
                    // -1.
                    result.Payload = annotationList.OrderByDescending(a => a.ID).ToList();
                }
                else
                {
                    await this.ReturnAnnotationsFromLocalRepo(result, contentID, chartLanguageID);
                }
            }
            else
            {
                await this.ReturnAnnotationsFromLocalRepo(result, contentID, chartLanguageID);
            }

            return result;
        }

        /// <summary>
        /// Fills the caller's result object in place. Any repository exception becomes a failed
        /// result instead of being thrown.
        /// </summary>
        private async Task ReturnAnnotationsFromLocalRepo(AnnotationListResult result, int contentID, int chartLanguageID)
        {
            App.Logger<AnnotationService>().Trace("... from offline repo");

            try
            {
                var localAnnotations = await this.GetMigratedLocalAnnotationsAsync(contentID, chartLanguageID);

                result.Payload = localAnnotations.Select(a => a.AsAnnotationListItem()).OrderByDescending(a => a.ID).ToList();
            }
            catch (Exception e)
            {
                result.Fail("Getting offline annotations failed");
                App.Logger<AnnotationService>().Error(e, "Exception occurred while retrieving annotation cache");
            }
        }

        /// <summary>
        /// Reuses the stored record when there is one, so its Version and IsNewVersionAvailable are
        /// kept and the version argument is ignored. Otherwise it builds a new record from the
        /// arguments. Either way, the save and the cloud push are done by the overload below.
        /// </summary>
        public async Task<AnnotationListItemResult> UpdateAnnotationAsync(int annotationID, int contentID, int chartLanguageID, ChartContentType contentType, string title, int version, List<Annotation> annotations, bool force = false)
        {
            var localResult = await this.GetOfflineAnnotationAsync(annotationID);

            ChartAnnotation localAnnotation;

            if (localResult.IsSuccess)
            {
                localAnnotation = localResult.Payload;

                localAnnotation.Title = title;
                localAnnotation.Annotations = annotations;
            }
            else
            {
                localAnnotation = new ChartAnnotation
                {
                    ID = annotationID,
                    Annotations = annotations,
                    ContentID = contentID,
                    ChartLanguageID = chartLanguageID,
                    ContentType = contentType,
                    Title = title,
                    Version = version
                };
            }

            return await this.UpdateAnnotationAsync(localAnnotation, force);
        }

        /// <summary>
        /// The record is always saved locally with HasLocalChanges true before any cloud call, so
        /// an edit survives a failed push. An ID below 1 means the record is created on the API;
        /// any other ID is updated there. On success the record is re-keyed to the cloud ID through
        /// UpdateAnnotationForCloudIdAsync. Any failure, including an exception, returns the local
        /// item marked as having local changes.
        /// </summary>
        public async Task<AnnotationListItemResult> UpdateAnnotationAsync(ChartAnnotation annotation, bool force = false)
        {
            App.Logger<AnnotationService>().Trace("Updating offline annotation " + annotation.Title);

            var result = new AnnotationListItemResult();

            annotation.HasLocalChanges = true;
            await this._annotationRepository.SaveAsync(annotation, ContextType.User);

            // A record flagged as outdated is not pushed, so that newer cloud data is not
            // overwritten; force skips this check.
            if (!force && annotation.IsNewVersionAvailable)
            {
                this.ResultWithoutCloudUpdate(result, annotation);
                return result;
            }

            App.Logger<AnnotationService>().Trace("Updating cloud annotation " + annotation.Title);

            try
            {
                var annotationSerialized = JsonConvert.SerializeObject(annotation.Annotations);

                if (annotation.ID < 1)
                {
                    var createResult = await this._api.CreateAnnotationAsync(annotation.ContentID, annotation.ChartLanguageID, annotation.ContentType.AsWelroDexContentType(), annotation.Title, annotationSerialized);

                    if (createResult.Type == ApiResultType.Authenticated && createResult.AnnotationID > 0)
                    {
                        await this.UpdateAnnotationForCloudIdAsync(result, annotation, createResult.AnnotationID, createResult.Version);
                    }
                    else
                    {
                        this.ResultWithoutCloudUpdate(result, annotation);
                    }
                }
                else
                {
                    var updateResult = await this._api.UpdateAnnotationAsync(annotation.ID, annotation.ContentID, annotation.ChartLanguageID, annotation.ContentType.AsWelroDexContentType(), annotation.Title, annotationSerialized);

                    if (updateResult.Type == ApiResultType.Authenticated && updateResult.AnnotationID > 0)
                    {
                        await this.UpdateAnnotationForCloudIdAsync(result, annotation, updateResult.AnnotationID, updateResult.Version);
                    }
                    else
                    {
                        this.ResultWithoutCloudUpdate(result, annotation);
                    }
                }
            }
            catch (Exception e)
            {
                App.Logger<AnnotationService>().Error(e, "Updating cloud annotation " + annotation.Title + " failed");
                this.ResultWithoutCloudUpdate(result, annotation);
            }

            return result;
        }

        /// <summary>
        /// Deletes the record under its old ID before reassigning it. Example: local record -2
        /// becomes cloud record 15. Without the delete, both -2 and 15 would stay in the
        /// repository.
        /// </summary>
        private async Task UpdateAnnotationForCloudIdAsync(AnnotationListItemResult result, ChartAnnotation annotation, int annotationID, int version)
        {
            await this._annotationRepository.DeleteAsync(annotation.ID, ContextType.User);

            annotation.HasLocalChanges = false;
            result.Payload = new AnnotationListItem
            {
                ID = annotation.ID = annotationID,
                Version = annotation.Version = version,
                Title = annotation.Title
            };

            await this._annotationRepository.SaveAsync(annotation, ContextType.User);
        }

        /// <summary>
        /// Gives the caller the local state with HasLocalChanges true on the returned item.
        /// </summary>
        private void ResultWithoutCloudUpdate(AnnotationListItemResult result, ChartAnnotation annotation)
        {
            result.Payload = annotation.AsAnnotationListItem();
            result.Payload.HasLocalChanges = true;
        }

        /// <summary>
        /// Compares one local record with a cloud list and either reports a conflict, reports a
        /// cloud delete, or pushes the local data. Example: local 7 at version 2 and cloud 7 at
        /// version 3 is a conflict. Local 7 at version 3 against cloud version 3 is pushed as an
        /// update. Local -1 is not found, but its ID is below 1, so it is created. The pushed
        /// result is not saved to the repository here, and API exceptions are not caught.
        /// </summary>
        public async Task<AnnotationSyncLogicResult> SyncAnnotation(ChartAnnotation localAnnotation, IEnumerable<AnnotationListItem> cloudAnnotations)
        {
            var result = new AnnotationSyncLogicResult();

            var cloudAnnotationListItem = cloudAnnotations.FirstOrDefault(a => a.ID == localAnnotation.ID);

            var foundInCloud = cloudAnnotationListItem != null;

            // The outdated flag is saved, so later calls to the ID-based overload report the
            // conflict without contacting the API.
            if (foundInCloud && cloudAnnotationListItem.Version > localAnnotation.Version)
            {
                localAnnotation.IsNewVersionAvailable = true;
                await this._annotationRepository.SaveAsync(localAnnotation, ContextType.User);

                result.Payload = new AnnotationSyncResult
                {
                    Annotation = localAnnotation
                };

                result.Fail("Annotation with higher version exists in cloud");
            }
            else if (!foundInCloud && localAnnotation.ID > 0)
            {
                await this._annotationRepository.DeleteAsync(localAnnotation.ID, ContextType.User);

                result.Payload = new AnnotationSyncResult
                {
                    DeletedInCloud = true
                };

                result.Fail("Annotation deleted in cloud");
            }
            else
            {
                var annotationSerialized = JsonConvert.SerializeObject(localAnnotation.Annotations);
                if (localAnnotation.ID < 1)
                {
                    var createResult = await this._api.CreateAnnotationAsync(localAnnotation.ContentID, localAnnotation.ChartLanguageID, localAnnotation.ContentType.AsWelroDexContentType(), localAnnotation.Title, annotationSerialized);

                    if (createResult.Type == ApiResultType.Authenticated && createResult.AnnotationID > 0)
                    {
                        result.Payload = new AnnotationSyncResult
                        {
                            Annotation = this.Parse(createResult, localAnnotation.Annotations)
                        };
                    }
                }
                else
                {
                    var updateResult = await this._api.UpdateAnnotationAsync(localAnnotation.ID, localAnnotation.ContentID, localAnnotation.ChartLanguageID, localAnnotation.ContentType.AsWelroDexContentType(), localAnnotation.Title, annotationSerialized);

                    if (updateResult.Type == ApiResultType.Authenticated && updateResult.AnnotationID > 0)
                    {
                        result.Payload = new AnnotationSyncResult
                        {
                            Annotation = this.Parse(updateResult, localAnnotation.Annotations)
                        };
                    }
                }
            }

            // Covers an API answer that did not authenticate or returned ID 0 or less in either
            // push branch: the result gets an empty payload and a failure with an empty message.
            if (result.Payload == null)
            {
                result.Payload = new AnnotationSyncResult();
                result.Fail("");
            }

            return result;
        }

        /// <summary>
        /// Loads the stored record and checks it before going to the network. A missing record is
        /// reported as deleted in the cloud, and a record already flagged as outdated is reported
        /// as a conflict. Otherwise it fetches the cloud list and hands off to the overload above.
        /// </summary>
        public async Task<AnnotationSyncLogicResult> SyncAnnotation(int annotationID, int contentID, int chartLanguageID, ChartContentType contentType)
        {
            var result = new AnnotationSyncLogicResult();

            var localAnnotation = await this._annotationRepository.GetAsync(annotationID, ContextType.User);

            if (localAnnotation == null)
            {
                result.Payload = new AnnotationSyncResult
                {
                    DeletedInCloud = true
                };

                result.Fail("Annotation deleted in cloud");
            }
            else if(localAnnotation.IsNewVersionAvailable)
            {
                result.Payload = new AnnotationSyncResult
                {
                    Annotation = localAnnotation
                };

                result.Fail("Offline annotation has conflicts with cloud");
            }
            else
            {
                var annotationListResult = await this.GetCloudAnnotationListAsync(contentID, chartLanguageID, contentType);

                if (annotationListResult.IsSuccess)
                {
                    return await this.SyncAnnotation(localAnnotation, annotationListResult.Payload);
                }
            }

            // Reached when the cloud list could not be fetched; unlike the other overload, the
            // payload stays null here.
            if (result.Payload == null)
            {
                result.Fail($"Unknown error syncing annotationID: {annotationID}, contentID: {contentID}, contentType: {contentType}");
            }

            return result;
        }

        /// <summary>
        /// The new title is saved locally before the API call and is kept even if the rename then
        /// fails. API exceptions are not caught. A missing local record does not stop the cloud
        /// rename.
        /// </summary>
        public async Task<AnnotationListItemResult> RenameAnnotationAsync(int annotationID, int contentID, int chartLanguageID, ChartContentType contentType, string title)
        {
            App.Logger<AnnotationService>().Trace($"Renaming annotation {annotationID}: {title}");

            var result = new AnnotationListItemResult();

            var annotationResult = await this._annotationRepository.GetAsync(annotationID, ContextType.User);

            if (annotationResult != null)
            {
                annotationResult.Title = title;
                await this._annotationRepository.SaveAsync(annotationResult, ContextType.User);
            }

            var renameResult = await this._api.RenameAnnotationAsync(annotationID, contentID, chartLanguageID, contentType.AsWelroDexContentType(), title);

            if (renameResult.Type == ApiResultType.Authenticated && renameResult.AnnotationID > 0)
            {
                result.Payload = new AnnotationListItem
                {
                    ID = renameResult.AnnotationID,
                    Version = renameResult.Version,
                    Title = renameResult.Title
                };
            }
            else
            {
                result.Fail(renameResult.Message);
            }

            return result;
        }

        /// <summary>
        /// Only the API is called and nothing is written to the repository. A null annotations
        /// argument is passed to the API as a null string, not as an empty JSON array.
        /// </summary>
        public async Task<AnnotationListItemResult> DuplicateAnnotationAsync(int annotationID, int contentID, int chartLanguageID, ChartContentType contentType, string title = null, List<Annotation> annotations = null)
        {
            App.Logger<AnnotationService>().Trace($"Duplicating annotation {annotationID}: {title}");

            var result = new AnnotationListItemResult();

            try
            {
                var annotationSerialized = annotations == null ? null : JsonConvert.SerializeObject(annotations);

                var duplicateResult = await this._api.DuplicateAnnotationAsync(annotationID, contentID, chartLanguageID, contentType.AsWelroDexContentType(), title, annotationSerialized);

                if (duplicateResult.Type == ApiResultType.Authenticated && duplicateResult.AnnotationID > 0)
                {
                    result.Payload = new AnnotationListItem
                    {
                        ID = duplicateResult.AnnotationID,
                        Version = duplicateResult.Version,
                        Title = duplicateResult.Title
                    };
                }
                else
                {
                    result.Fail(duplicateResult.Message);
                }
            }
            catch (Exception e)
            {
                App.Logger<AnnotationService>().Error(e, "Api attempt to duplicate annotation failed");
                result.Fail(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Fetches one annotation, parses its payload, and saves it locally. With overwriteExisting
        /// false it saves only when no local record has that ID, which lets CheckForUpdatesAsync
        /// fetch without overwriting unsynced edits.
        /// </summary>
        private async Task<ChartAnnotationResult> GetFromApiAsync(int annotationID, int contentID, int chartLanguageID, ChartContentType contentType, bool overwriteExisting = true)
        {
            App.Logger<AnnotationService>().Trace($"Getting annotation {annotationID} from api");

            var result = new ChartAnnotationResult();

            var serverResult = await this._api.GetAnnotationAsync(annotationID, contentID, chartLanguageID, contentType.AsWelroDexContentType());

            if (serverResult.Type == ApiResultType.Authenticated && serverResult.AnnotationID > 0)
            {
                var annotation = this.Parse(serverResult, this._dtoParsingService.ParseAnnotations(serverResult.Annotation).ToList());
                result.Payload = annotation;

                var save = true;
                if (!overwriteExisting)
                {
                    save = !await this._annotationRepository.ExistsAsync(annotationID, ContextType.User);
                }

                if (save)
                {
                    await this.SaveOffline(annotation);
                }
            }
            else
            {
                result.Fail(serverResult.Message);
            }

            return result;
        }

        /// <summary>
        /// If the local copy has unsynced edits, only IsNewVersionAvailable is set, and only in
        /// memory. If it has none, the cloud copy is saved and replaces the payload.
        /// </summary>
        private async Task CheckForUpdatesAsync(ChartAnnotationResult localResult)
        {
            if (!App.Connectivity.IsConnected)
            {
                return;
            }

            // Passing false stops GetFromApiAsync from saving, because a local record with this ID
            // already exists.
            var annotationResult = await this.GetFromApiAsync(localResult.Payload.ID, localResult.Payload.ContentID, localResult.Payload.ChartLanguageID, localResult.Payload.ContentType, false);

            if (annotationResult.IsSuccess)
            {
                if (localResult.Payload.HasLocalChanges)
                {
                    localResult.Payload.IsNewVersionAvailable = localResult.Payload.Version < annotationResult.Payload.Version;
                }
                else
                {
                    await this.SaveOffline(annotationResult.Payload);
                    localResult.Payload = annotationResult.Payload;
                }
            }
        }

        /// <summary>
        /// Builds a domain record from an API answer. The content type arrives as a number and is
        /// cast to the API enum before it is converted. Every part in the given list is changed in
        /// place to the API's ContentID.
        /// </summary>
        private ChartAnnotation Parse(AnnotationResultDTO annotationResult, List<Annotation> annotations)
        {
            var apiContentType = (WelroDexContentType)annotationResult.ContentType;

            annotations.ForEach(a => a.ContentID = annotationResult.ContentID);

            return new ChartAnnotation
            {
                ID = annotationResult.AnnotationID,
                Version = annotationResult.Version,
                Title = annotationResult.Title,
                ContentID = annotationResult.ContentID,
                ChartLanguageID = annotationResult.ChartLanguageID,
                ContentType = apiContentType.AsChartContentType(),
                Annotations = annotations
            };
        }

        /// <summary>
        /// Stores an already built record unchanged.
        /// </summary>
        private async Task SaveOffline(ChartAnnotation annotation)
        {
            App.Logger<AnnotationService>().Debug($"Saving annotation {annotation.Title} version {annotation.Version} to repository");

            await this._annotationRepository.SaveAsync(annotation, ContextType.User);
        }

        /// <summary>
        /// With no id given, a new local ID is chosen below every stored ID, and never above -1.
        /// Example: stored IDs 5 and 12 give -1; stored IDs -3 and 7 give -4; an empty store gives
        /// lowest 0, then -1. HasLocalChanges is true exactly when the ID is below 1.
        /// </summary>
        private async Task<int> SaveOffline(int contentID, int chartLanguageID, ChartContentType contentType, string title, List<Annotation> annotations = null, int? id = null, int version = 0)
        {
            App.Logger<AnnotationService>().Debug($"Saving annotation {title} version {version} to repository");

            if (id == null)
            {
                var lowestId = await this._annotationRepository.GetAllAsync(ContextType.User);

                var lowestID = lowestId.Select(a => a.ID).OrderBy(d => d).FirstOrDefault();

                id = lowestID > 0 ? -1 : lowestID - 1;
            }

            var local = new ChartAnnotation
            {
                ID = id.Value,
                Version = version,
                Title = title,
                ContentID = contentID,
                ChartLanguageID = chartLanguageID,
                ContentType = contentType,
                Annotations = annotations,
                HasLocalChanges = (id.Value < 1)
            };

            await this._annotationRepository.SaveAsync(local, ContextType.User);

            return id.Value;
        }

        /// <summary>
        /// Some stored records carry the language ID in their ContentID field. Records that are not
        /// yet migrated and whose ContentID equals chartLanguageID are rewritten to the given
        /// contentID, and so are their parts. All stored records matching the content and language,
        /// including the ones just rewritten, are then marked migrated and saved. Every call saves
        /// each matching record again.
        /// </summary>
        private async Task<IEnumerable<ChartAnnotation>> GetMigratedLocalAnnotationsAsync(int contentID, int chartLanguageID)
        {
            var allLocalAnnotations = await this._annotationRepository.GetAllAsync(ContextType.User);

            // Some local annotations have a different contentId than the one reported by the API. We migrate those to our content id first
            var localAnnotationsToMigrate = allLocalAnnotations.Where(a => !a.IsMigrated && a.ContentID == chartLanguageID);

            foreach (var localAnnotation in localAnnotationsToMigrate)
            {
                localAnnotation.ContentID = contentID;
                localAnnotation.ChartLanguageID = chartLanguageID;

                foreach (var annotationPart in localAnnotation.Annotations)
                {
                    annotationPart.ContentID = contentID;
                }

                await this._annotationRepository.SaveAsync(localAnnotation, ContextType.User);
            }

            // This filters the same object instances the loop changed, so records migrated above
            // are included.
            var annotationsForContent = allLocalAnnotations.Where(a => a.ContentID == contentID && a.ChartLanguageID == chartLanguageID).ToArray();

            foreach (var chartAnnotation in annotationsForContent)
            {
                chartAnnotation.IsMigrated = true;
                await this._annotationRepository.SaveAsync(chartAnnotation, ContextType.User);
            }

            return annotationsForContent;
        }
    }
}
