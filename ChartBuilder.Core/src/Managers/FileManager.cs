/*
 * Reads and writes whole text files by name inside the user's Documents folder, which is resolved
 * on every call.
 */
namespace ChartBuilder.Core.Managers
{
    using Interfaces;
    using System;
    using System.IO;

    public class FileManager : IFileManager
    {
        public string ReadFile(string fileName)
        {
            string value = null;
            string textFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
            if (File.Exists(textFilePath))
            {
                value = File.ReadAllText(textFilePath);
            }

            // Null when the file does not exist.
            return value;
        }

        public void SaveFile(string fileName, string text)
        {
            string textFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
            // WriteAllText creates the file or replaces its whole contents.
            File.WriteAllText(textFilePath, text);
        }
    }
}
