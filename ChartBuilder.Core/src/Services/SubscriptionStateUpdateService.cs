/*
 * Clears offline cached data and adjusts stored setlists when the user's subscriptions change.
 * HandleSubscriptionRefreshAsync compares an old and a new subscription state and runs, awaiting
 * each in turn, the cloud, rehearsal-mix and content purges whose conditions hold. A change in
 * content activity is passed on to ProcessSubscriptionStateChangedAsync, which can also be called
 * directly. That method purges catalog data, rewrites placeholder flags on account-level modified
 * setlists and then sends a SubscriptionStateUpdatedMessage so listeners can refresh.
 */
using System.Threading.Tasks;

using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;

namespace ChartBuilder.Core.Services
{
    public class SubscriptionStateUpdateService : ISubscriptionStateUpdateService
    {
        private readonly IRepositoryService _repositoryService;
        private readonly IModifiedSetlistRepository _modifiedSetlistRepository;

        public SubscriptionStateUpdateService(IRepositoryService repositoryService,
                                              IModifiedSetlistRepository modifiedSetlistRepository)
        {
            _repositoryService = repositoryService;
            _modifiedSetlistRepository = modifiedSetlistRepository;
        }

        public async Task ProcessSubscriptionStateChangedAsync(bool hasActiveContentSubscription)
        {
            // Catalog PDFs are purged only when the content subscription is no longer active; the
            // chart and setlist catalog data below are purged in both cases.
            if (!hasActiveContentSubscription)
            {
                await _repositoryService.PurgeOfflineCatalogPDFDataAsync();
            }

            await _repositoryService.PurgeOfflineCatalogChartDataAsync();
            await _repositoryService.PurgeOfflineSetlistDataAsync();

            // Make sure any global modified setlists get flipping placeholder rights!
            var modifiedSetlists = await _modifiedSetlistRepository.GetAllAsync(ContextType.Account);
            App.Logger().Trace($"Found {modifiedSetlists.Count} modified Setlists to update after subscription state changed");
            // Every modified setlist is saved back, even when none of its songs changed.
            foreach (var setlist in modifiedSetlists)
            {
                foreach (var song in setlist.Songs)
                {
                    // Only songs of this one chart content type get their placeholder flag
                    // rewritten; songs of any other type keep theirs.
                    if (song.ContentType == ChartContentType.DralalioChart)
                    {
                        // Starts as true when the song is unavailable or the subscription is
                        // inactive. Both operands are bools, so the non-short-circuit | gives the
                        // same result as ||.
                        bool showPlaceholder = !song.Available | !hasActiveContentSubscription;
                        // With no active subscription, an available song that is currently not a
                        // placeholder keeps showing its content. Trace: inactive, Available true,
                        // ShowPlaceholder false gives true above, then false here. The same song
                        // with ShowPlaceholder true stays true.
                        if (!hasActiveContentSubscription && !song.ShowPlaceholder && song.Available)
                        {
                            showPlaceholder = false;
                        }
                        song.ShowPlaceholder = showPlaceholder;
                    }
                }

                await _modifiedSetlistRepository.SaveAsync(setlist, ContextType.Account);
            }

            // Notify
            App.Messenger.Send(new SubscriptionStateUpdatedMessage());
        }

        public async Task HandleSubscriptionRefreshAsync(ChartBuilderAppSubscriptionState oldSubscription, ChartBuilderAppSubscriptionState newSubscription)
        {
            // Always clean up PDF cloud content if the actual platform subscriptions change
            if (oldSubscription.HasCloud != newSubscription.HasCloud)
            {
                App.Logger().Trace("Cleaning up offline repo data for CLOUD subscription changes...");
                // A) Pdfs
                await _repositoryService.PurgeOfflineCloudPDFDataAsync();
                // B) Arrangements/Setlists
                await _repositoryService.PurgeOfflineArrangementDataAsync();
                // C) Charts
                await _repositoryService.PurgeOfflineCloudChartDataAsync();
            }
            else if (oldSubscription.CloudType > CloudType.CloudProStandard && newSubscription.CloudType <= CloudType.CloudProStandard)
            {
                // Reached only when cloud access itself is unchanged. It relies on the enum's
                // numeric order: a drop from a tier above CloudProStandard to that tier or below
                // purges PDFs and arrangements but keeps cloud chart data.
                App.Logger().Trace("Cleaning up offline repo data for CLOUD tier changes...");
                // A) Pdfs
                await _repositoryService.PurgeOfflineCloudPDFDataAsync();
                // B) Arrangements/Setlists
                await _repositoryService.PurgeOfflineArrangementDataAsync();
            }

            // Do same for RMix
            if ((oldSubscription.RehearsalMixIsActive || oldSubscription.HasActiveIndividualSubscription) && 
                ((!newSubscription.RehearsalMixIsActive && !newSubscription.HasActiveIndividualSubscription)))
            {
                // Runs only when the user had rehearsal mix through either route before and has it
                // through neither now; gaining or keeping access purges nothing.
                App.Logger().Trace("Cleaning up offline repo data for RMIX subscription changes...");
                // Note: We dont check for a modified setlist that may contain RMix content
                // as RMix only affects downloads, which rehearsal members don't have and individuals
                // don't have modified setlists
                await _repositoryService.PurgeOfflineRehearsalMixDataAsync();
            }

            // Clean up content from Chart DB
            if (oldSubscription.IsActive != newSubscription.IsActive)
            {
                App.Logger().Trace("Cleaning up offline repo data for CONTENT subscription changes...");
                // The new state is passed in, so a lapse purges catalog PDFs as well, while a
                // renewal purges only the chart and setlist catalog data.
                await ProcessSubscriptionStateChangedAsync(newSubscription.IsActive);
            }
        }
    }
}
