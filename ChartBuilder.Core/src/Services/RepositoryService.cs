/*
 * Clears locally stored offline data for the account context: charts and placeholders, PDFs,
 * setlists, arrangements and rehearsal-mix stem records with their files. Each purge deletes
 * repository rows first and then, where files exist, asks the file service to remove them.
 * PurgeOfflineDataAsync chains the chart, PDF, rehearsal-mix and setlist purges, while the PDF
 * purges by content type remove only PDFs whose type matches or cannot be found.
 */
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
    public class RepositoryService : IRepositoryService
    {
        private readonly IPlaceholderRepository _placeholderRepository;
        private readonly IChartRepository _chartRepository;
        private readonly ISetlistRepository _setlistRepository;
        private readonly IRehearsalMixStemFileInfoRepository _stemFileInfoRepository;
        private readonly IPdfRepository _pdfRepository;
        private readonly IArrangementRepository _arrangementRepository;
        private readonly IFileService _fileService;

        public RepositoryService(IPlaceholderRepository placeholderRepository, IChartRepository chartRepository, ISetlistRepository setlistRepository, IRehearsalMixStemFileInfoRepository stemFileInfoRepository, IPdfRepository pdfRepository, IArrangementRepository arrangementRepository, IFileService fileService)
        {
            _placeholderRepository = placeholderRepository;
            _chartRepository = chartRepository;
            _setlistRepository = setlistRepository;
            _stemFileInfoRepository = stemFileInfoRepository;
            _pdfRepository = pdfRepository;
            _arrangementRepository = arrangementRepository;
            _fileService = fileService;
        }

        public Task PurgeOfflineArrangementDataAsync()
        {
            return _arrangementRepository.DeleteAllAsync(ContextType.Account);
        }

        public async Task PurgeOfflineCatalogChartDataAsync()
        {
            await _placeholderRepository.DeleteAllAsync(ContextType.Account);
            await _chartRepository.DeleteAllCatalogChartsAsync(ContextType.Account);
        }

        public Task PurgeOfflineCloudChartDataAsync()
        {
            return _chartRepository.DeleteAllCloudChartsAsync(ContextType.Account);
        }

        /// <summary>
        /// Runs the purges one after another in this order; arrangement data is only removed by
        /// PurgeOfflineArrangementDataAsync.
        /// </summary>
        public async Task PurgeOfflineDataAsync()
        {
            await _placeholderRepository.DeleteAllAsync(ContextType.Account);
            await _chartRepository.DeleteAllAsync(ContextType.Account);
            await PurgeOfflinePDFDataAsync();
            await PurgeOfflineRehearsalMixDataAsync();
            await PurgeOfflineSetlistDataAsync();
        }

        /// <summary>
        /// Deletes every PDF row and then all PDF files, whatever their content type.
        /// </summary>
        public async Task PurgeOfflinePDFDataAsync()
        {
            await _pdfRepository.DeleteAllAsync(ContextType.Account);
            _fileService.CleanPdfFiles();
        }

        public Task PurgeOfflineCatalogPDFDataAsync()
        {
            return PurgeOfflinePDFDataByContentTypeAsync(ChartContentType.DralalioChart);
        }

        public Task PurgeOfflineCloudPDFDataAsync()
        {
            return PurgeOfflinePDFDataByContentTypeAsync(ChartContentType.CloudChart);
        }

        /// <summary>
        /// Repository rows are cleared before the files, and the files are removed from disk after
        /// the rows.
        /// </summary>
        public async Task PurgeOfflineRehearsalMixDataAsync()
        {
            await _stemFileInfoRepository.DeleteAllAsync(ContextType.Account);
            _fileService.PurgeAllRehearsalMixFiles();
        }

        public Task PurgeOfflineSetlistDataAsync()
        {
            return _setlistRepository.DeleteAllAsync(ContextType.Account);
        }

        /// <summary>
        /// Deletes each PDF whose content type matches, or whose type cannot be found at all; PDFs
        /// of the other type are kept.
        /// </summary>
        private async Task PurgeOfflinePDFDataByContentTypeAsync(ChartContentType contentType)
        {
            try
            {
                List<Chart> allCharts = null;
                // Charts are loaded at most once, and only when some PDF lacks its own
                // ContentType.
                async Task<List<Chart>> GetAllChartsAsync()
                {
                    if (allCharts == null)
                        allCharts = await _chartRepository.GetAllAsync(ContextType.Account);
                    return allCharts;
                }
                var allPdfs = await _pdfRepository.GetAllAsync(ContextType.Account);
                foreach (var pdf in allPdfs)
                {
                    // A PDF without a ContentType takes the type of the first chart with the same
                    // LibraryID; with no such chart the type stays null.
                    var type = pdf.ContentType ?? (await GetAllChartsAsync()).FirstOrDefault(c => c.LibraryID == pdf.LibraryID)?.ChartType;
                    // A null type does not skip, so PDFs of unknown type are deleted by both the
                    // catalog and the cloud purge.
                    if (type != null && type != contentType)
                        continue;
                    // The row is deleted before its files, so an exception thrown partway leaves
                    // the PDFs already handled removed and the rest untouched.
                    await _pdfRepository.DeleteAsync(pdf.ID, ContextType.Account);
                    _fileService.DeleteFilesForPdf(pdf.ID);
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the loop and is logged rather than thrown, so callers cannot
                // tell a partial purge from a complete one.
                App.Logger().Error(ex, "Failed to purge offline PDF data");
            }
        }
    }
}
