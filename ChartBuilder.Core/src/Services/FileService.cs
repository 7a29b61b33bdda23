/*
 * Wraps System.IO file access and manages two folders under the Xamarin.Essentials cache
 * directory: a 'pdfs' folder with one subfolder per PDF ID, and a 'RehearsalMix' folder. The
 * cleanup methods differ in reach. Deleting one PDF removes its folder with its contents; cleaning
 * the PDF cache deletes files but keeps folders; rehearsal mix cleanup deletes only top-level
 * files.
 */
using System.IO;
using Xamarin.Essentials;

namespace ChartBuilder.Core.Services
{
    public class FileService : IFileService
    {
        public string CacheDirectory => FileSystem.CacheDirectory;

        public string RehearsalMixFilesDirectory { get; }

        public string PdfDirectory { get; }

        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public FileService()
        {
            this.PdfDirectory = Path.Combine(CacheDirectory, "pdfs");
            // Stored as a bare folder name; PurgeAllRehearsalMixFiles combines it with the cache
            // directory.
            this.RehearsalMixFilesDirectory = "RehearsalMix";
        }

        public void PurgeAllRehearsalMixFiles()
        {
            // cleanup rehearsal mix folder and files
            var files = Path.Combine(FileSystem.CacheDirectory, RehearsalMixFilesDirectory);
            if (Directory.Exists(files))
            {
                // Only files directly in the folder are deleted; subfolders and their contents
                // remain.
                foreach (var file in Directory.GetFiles(files))
                {
                    File.Delete(file);
                }
            }
        }

        public string GetPdfDestination(int pdfID)
        {
            // Example: pdfID 42 maps to <cache>/pdfs/42.
            string directoryName = string.Format("{0}", pdfID);
            string destination = Path.Combine(PdfDirectory, directoryName);
            return destination;
        }

        public void DeleteFilesForPdf(int pdfID)
        {
            var destination = GetPdfDestination(pdfID);
            // attempt to delete the directory for pdf[pdfid]
            if (Directory.Exists(destination))
            {
                Directory.Delete(destination, recursive: true);
            }
        }

        /// <summary>
        /// Remove all files from the pdf cache directory (CacheDir/pdfs)
        /// </summary>
        public void CleanPdfFiles()
        {
            if (!Directory.Exists(PdfDirectory))
            {
                return;
            }

            // Files are enumerated across all subfolders, but the subfolders themselves are left
            // in place.
            var pdfFiles = Directory.EnumerateFiles(PdfDirectory, "*", SearchOption.AllDirectories);

            foreach (var file in pdfFiles)
            {
                File.Delete(file);
            }
        }
    }
}
