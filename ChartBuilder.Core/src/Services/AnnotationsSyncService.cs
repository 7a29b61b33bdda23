/*
 * Uploads local annotations to the cloud whenever the device comes online, or the user becomes
 * authenticated while online. SyncAnnotations takes the migrated user-context annotations and
 * groups them by content ID, then by chart language. It fetches one cloud list per group and syncs
 * each annotation against it. Each accepted annotation is stored again locally under the
 * API-issued ID and version, and the new IDs for a group are broadcast in one message. Failures
 * are logged per annotation and per group, so the rest of the run continues.
 */
using ChartBuilder.Core.API;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using Xamarin.Essentials;

namespace ChartBuilder.Core.Services
{
    public class AnnotationsSyncService
    {
        readonly IAnnotationService _annotationService;
        readonly IAnnotationRepository _annotationRepository;
        readonly IAccountProvider _accountProvider;

        public AnnotationsSyncService(
            IAnnotationService annotationService,
            IAnnotationRepository annotationRepository,
            IAccountProvider accountProvider)
        {
            _annotationService = annotationService;
            _annotationRepository = annotationRepository;
            _accountProvider = accountProvider;

            // These subscriptions tie the instance to app-wide events, so a sync starts without
            // any caller invoking SyncAnnotations.
            App.Connectivity.ConnectivityChanged += OnConnectivityChanged;
            App.Messenger.Register<AuthenticationChangedMessage>(this, HandleAuthenticationChangedMessage);
        }

        public async Task SyncAnnotations()
        {
            // When offline the method returns at once and touches nothing, because every later
            // step needs the cloud.
            if (!App.Connectivity.IsConnected)
            {
                return;
            }

            var localAnnotations = await _annotationRepository.GetAllAsync(ContextType.User);

            var migratedAnnotations = localAnnotations.Where(a => a.IsMigrated);
            var groupedByContentID = migratedAnnotations.GroupBy(a => a.ContentID);

            foreach (var contentIdGroup in groupedByContentID)
            {
                // Partition annotations by chart language
                var groupedByContentLanguageID = contentIdGroup.GroupBy(a => a.ChartLanguageID);

                foreach (var id in groupedByContentLanguageID)
                {
                    try
                    {
                        var syncedAnnotationIDs = new List<int>();

                        var contentID = contentIdGroup.Key;
                        var contentLanguageID = id.Key;
                        // Read from the first member, and GroupBy never yields an empty group, so
                        // First cannot throw; that one content type is used for the whole group's
                        // fetch.
                        var contentType = id.First().ContentType;

                        AnnotationListResult cloudAnnotationListResult = await _annotationService.GetCloudAnnotationListAsync(contentID, contentLanguageID, contentType);

                        var cloudListFetched = cloudAnnotationListResult?.IsSuccess is true;

                        // If the list fetch fails or returns null, no annotation in the group is
                        // synced, syncedAnnotationIDs stays empty and no message is sent.
                        if (cloudListFetched)
                        {
                            // Save each annotation individually
                            foreach (var annotation in id)
                            {
                                try
                                {
                                    var result = await _annotationService.SyncAnnotation(annotation, cloudAnnotationListResult.Payload);

                                    if (result.IsSuccess)
                                    {
                                        int apiIssuedAnnotationID = result.Payload.Annotation.ID;
                                        syncedAnnotationIDs.Add(apiIssuedAnnotationID);

                                        // The local record is deleted under its old ID before the
                                        // ID is swapped, so the store keeps one copy, keyed by the
                                        // API ID. For example, local annotation 7 issued as 1502
                                        // is deleted as 7 and saved as 1502 with HasLocalChanges
                                        // false.
                                        await _annotationRepository.DeleteAsync(annotation.ID, ContextType.User);
                                        annotation.HasLocalChanges = false;
                                        annotation.ID = apiIssuedAnnotationID;
                                        annotation.Version = result.Payload.Annotation.Version;

                                        await _annotationRepository.SaveAsync(annotation, ContextType.User);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Caught per annotation, so one failing upload does not skip
                                    // the rest of its group.
                                    App.Logger().Error(ex, $"Auto sync of annotation {annotation.Title} for contentID {annotation.ContentID} failed");
                                }
                            }
                        }

                        if (syncedAnnotationIDs.Any())
                        {
                            App.Messenger.Send(new AnnotationsSyncedMessage(syncedAnnotationIDs));
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Logger().Error(ex, $"Auto sync of annotations for contentID {contentIdGroup.Key} failed");
                    }
                }
            }
        }

        /// <summary>
        /// This is an async void event handler, so its own catch keeps a failed sync from
        /// propagating out of the handler.
        /// </summary>
        private async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (App.Connectivity.IsConnected)
            {
                try
                {
                    await SyncAnnotations();
                }
                catch (Exception ex)
                {
                    App.Logger().Error(ex, "Auto sync of annotations on connectivity change failed");
                }
            }
        }

        private async void HandleAuthenticationChangedMessage(AuthenticationChangedMessage message)
        {
            // Syncs only when an account is authenticated and a connection exists, so signing out
            // triggers no sync.
            if (_accountProvider.IsAuthenticated && App.Connectivity.IsConnected)
            {
                await SyncAnnotations();
            }
        }
    }
}
