// Stands in for Xamarin.Forms' Android renderers: makes elements live, creates the Shell's pages and lays them out.
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ChartBuilder.Host
{
    public class Presenter
    {
        private readonly Application _app;
        private Page _shown;

        public Presenter(Application app)
        {
            _app = app;
            _app.DescendantAdded += (sender, e) =>
            {
                Realize(e.Element);
                // a page is laid out as it is added, as the phone lays it out in the frame that shows it, before data loaded off the main thread comes back
                if (e.Element is Page page)
                    page.Layout(new Rectangle(0, 0, HostPlatform.ScreenWidth, HostPlatform.ScreenHeight));
            };
        }

        public static IReadOnlyList<Page> ModalStack(Application app) =>
            (app.MainPage?.Navigation.ModalStack ?? new List<Page>()).Concat(PopupNavigation.Instance.PopupStack).ToList();

        // The page the user sees: the top modal page, else the Shell's (or navigation page's) current page.
        public static Page CurrentPage(Application app)
        {
            var page = ModalStack(app).LastOrDefault() ?? app.MainPage;
            while (true)
            {
                switch (page)
                {
                    case Shell shell: page = shell.CurrentPage; break;
                    case NavigationPage navigationPage: page = navigationPage.CurrentPage; break;
                    case TabbedPage tabbedPage: page = tabbedPage.CurrentPage; break;
                    case FlyoutPage flyoutPage: page = flyoutPage.Detail; break;
                    default: return page;
                }
            }
        }

        // Does what renderers do after a navigation; returns the page now shown.
        public Page Present()
        {
            if (_app.MainPage is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                content.GetOrCreateContent();
            var bounds = new Rectangle(0, 0, HostPlatform.ScreenWidth, HostPlatform.ScreenHeight);
            foreach (var root in new[] { _app.MainPage }.Concat(ModalStack(_app)).Where(p => p != null))
            {
                Realize(root);
                root.Layout(bounds);
            }
            var page = CurrentPage(_app);
            if (page != null)
            {
                Realize(page);
                page.Layout(bounds);
            }
            // a popup shows over the page without making it disappear, as on the phone
            if (page != _shown && !(page is Rg.Plugins.Popup.Pages.PopupPage))
            {
                _shown?.SendDisappearing();
                _shown = page;
                page?.SendAppearing();
            }
            return page;
        }

        public static void Realize(Element element)
        {
            if (element is VisualElement visualElement)
                visualElement.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Realize(child);
        }
    }

    // Measures what native views would: text by its length and font size, controls by their usual size.
    public static class TextMetrics
    {
        public static SizeRequest Measure(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var fontSize = view is IFontElement fontElement && fontElement.FontSize > 0 ? fontElement.FontSize : 14;
            var width = double.IsInfinity(widthConstraint) ? HostPlatform.ScreenWidth : widthConstraint;
            switch (view)
            {
                case Label label:
                    return MeasureText(TextScreen.TextOf(label), fontSize, widthConstraint, label.MaxLines);
                case Button button:
                    var text = MeasureText(button.Text, fontSize, widthConstraint - 32, 1).Request;
                    return new SizeRequest(new Size(text.Width + 32, Math.Max(48, text.Height + 16)));
                case Editor editor:
                    return new SizeRequest(new Size(width, Math.Max(48, MeasureText(editor.Text, fontSize, width, -1).Request.Height + 16)));
                case InputView _:
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    return new SizeRequest(new Size(width, 48));
                case Switch _:
                    return new SizeRequest(new Size(51, 31));
                case CheckBox _:
                case RadioButton _:
                    return new SizeRequest(new Size(32, 32));
                case Slider _:
                    return new SizeRequest(new Size(width, 40));
                case ProgressBar _:
                    return new SizeRequest(new Size(width, 4));
                case ActivityIndicator _:
                    return new SizeRequest(new Size(40, 40));
                default:
                    return new SizeRequest(Size.Zero);
            }
        }

        private static SizeRequest MeasureText(string text, double fontSize, double widthConstraint, int maxLines)
        {
            if (string.IsNullOrEmpty(text))
                return new SizeRequest(Size.Zero);
            var charWidth = fontSize * 0.55;
            var lines = 0;
            var widest = 0.0;
            foreach (var paragraph in text.Split('\n'))
            {
                var paragraphWidth = paragraph.Length * charWidth;
                var paragraphLines = Math.Max(1, (int)Math.Ceiling(paragraphWidth / Math.Max(widthConstraint, charWidth)));
                lines += paragraphLines;
                widest = Math.Max(widest, Math.Min(paragraphWidth, widthConstraint));
            }
            if (maxLines > 0)
                lines = Math.Min(lines, maxLines);
            return new SizeRequest(new Size(Math.Ceiling(widest), Math.Ceiling(lines * fontSize * 1.2)));
        }
    }
}
