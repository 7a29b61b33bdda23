using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ChartBuilder.Core.LogicResults;

namespace ChartBuilder.Core.Services
{
    public interface IRehearsalMixService
    {
        Task<RehearsalMixSongDetailsResult> GetSongDetailsAsync(int songID, int setlistSongID = 0, int demoSetlistSongID = 0);
        Task<IEnumerable<(int stemID, string mixType)>> GetOfflineStemIDsForSongAsync(int localKeyID, int songID, bool isCustomArrangement, bool isPreview);
        Task<(string path, int sampleRate)> GetLocalStemFilePathAsync(int stemID, int rehearsalMixKeyID, string mixType, bool isCustomArrangement, bool isPreview = false);
        Task<(string path, int sampleRate)> GetStemFilePathAsync(int stemID, int localKeyID, int rehearsalMixKeyID, string mixType, int songID, int setlistSongID, int demoSetlistSongID, bool isCustomArrangement, CancellationToken cancellationToken, bool isPreview, IProgress<double> progress);
        Task<string> GetAlbumArtPathAsync(int songID, string albumURL, IProgress<double> progress);
        Task<byte[]> DownloadBytesAsync(string url);
        Task DeleteErroredFileAsync(string file);
        bool TryMapPartID(int partID, out int mappedPartID);
    }
}
