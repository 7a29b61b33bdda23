using System.IO;
using Xamarin.Essentials;

namespace ChartBuilder.Core.Services
{
    public interface IFileService
    {
        string CacheDirectory { get; }
        string RehearsalMixFilesDirectory { get; }
        string PdfDirectory { get; }
        bool Exists(string path);
        void WriteAllBytes(string path, byte[] bytes);
        byte[] ReadAllBytes(string path);
        void PurgeAllRehearsalMixFiles();
        string GetPdfDestination(int pdfID);
        void DeleteFilesForPdf(int pdfID);
        void CleanPdfFiles();
    }
}
