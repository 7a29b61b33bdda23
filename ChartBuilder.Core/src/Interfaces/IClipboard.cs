/*
 * Clipboard text access: a check and a set that are synchronous, and a read that is async.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IClipboard
    {
        bool HasText { get; }
        void SetText(string text);
        System.Threading.Tasks.Task<string> GetTextAsync();
    }
}
