/*
 * Implements the app's clipboard interface on top of Xamarin.Essentials. SetText is async void, so
 * it returns before the write finishes and callers cannot await it.
 */
using ChartBuilder.Core.Interfaces;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace ChartBuilder.XForms.Utility
{
    public class Clipboard : IClipboard
    {
        public bool HasText => Xamarin.Essentials.Clipboard.HasText;

        public Task<string> GetTextAsync() => Xamarin.Essentials.Clipboard.GetTextAsync();

        public async void SetText(string text) => await Xamarin.Essentials.Clipboard.SetTextAsync(text);
    }
}
