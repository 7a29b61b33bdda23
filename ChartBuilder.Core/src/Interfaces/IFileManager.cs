/*
 * Saves text to, and reads text from, a file given its name.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IFileManager
    {
		void SaveFile(string fileName, string text);
		string ReadFile(string fileName);
    }
}
