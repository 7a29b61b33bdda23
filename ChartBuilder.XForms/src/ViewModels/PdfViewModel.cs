/*
 * Describes one rendered PDF page image. The constructor stores the content ID and image path,
 * reads the page number out of the file name and hands the same name segments to SetAspectRatio.
 * It then sets the dark-mode flag from the app's theme settings. All values are read-only with
 * change notification, and SetTheme is public so callers can recompute dark mode after the app
 * theme changes.
 */
using System.Globalization;
using System.Linq;
using ChartBuilder.Core;
using ChartBuilder.Core.Enum;
using GalaSoft.MvvmLight;

namespace ChartBuilder.XForms.ViewModels
{
    public partial class PdfViewModel : ViewModelBase, IPdfViewModel
    {
        public int ContentID { get; }

        public string ImagePath { get; }

        private float _aspectRatio;
        /// <summary>
        /// Gets the aspect ratio.
        /// </summary>
        public float AspectRatio
        {
            get => _aspectRatio;
            private set
            {
                if (_aspectRatio == value) return;

                _aspectRatio = value;
                RaisePropertyChanged();
            }
        }

        private int _pageNumber;
        /// <summary>
        /// Gets the page number for the given pdf.
        /// </summary>
        public int PageNumber
        {
            get => _pageNumber;
            private set
            {
                if (_pageNumber == value) return;

                _pageNumber = value;
                RaisePropertyChanged();
            }
        }

        private bool _isDarkMode;
        /// <summary>
        /// Gets whether the pdf is rendered in dark mode or with original colors.
        /// </summary>
        public bool IsDarkMode
        {
            get => _isDarkMode;
            private set
            {
                if (_isDarkMode == value) return;

                _isDarkMode = value;
                RaisePropertyChanged();
            }
        }

        public PdfViewModel(int contentID, string imagePath)
        {
            ContentID = contentID;
            ImagePath = imagePath;

            // Drops the last four characters, e.g. .png, splits the rest on dashes and reverses
            // the segments so the end of the name comes first. For chart-12-2.png the parts are 2,
            // 12, chart.
            var parts = ImagePath.Substring(0, ImagePath.Length - 4).Split('-').Reverse().ToArray();
            SetPageNumber(parts);
            SetAspectRatio(parts);
            SetTheme();
        }

        public void SetTheme()
        {
            // Dark mode needs both the theme-matching customization on and the current app theme
            // dark; if either is off the original colors are kept.
            IsDarkMode = FormsApp.ChartCustomizations.IsPdfThemeMatchingEnabled && FormsApp.CurrentTheme == ApplicationTheme.Dark;
        }

        private void SetPageNumber(string[] parts)
        {
            // The page number is the second segment from the end, 12 in the example above. A
            // missing or non-numeric segment leaves PageNumber at 0 and logs an error.
            var pageNumberPart = parts.Skip(1).FirstOrDefault();
            if(int.TryParse(pageNumberPart, out var pageNumber))
                PageNumber = pageNumber;
            else
                App.Logger().Error("Failed to get page number from file name: " + ImagePath);
        }

        private void SetAspectRatio(string[] parts)
        {
            // The last segment is the page size, e.g. 612x792, so the aspect ratio (height over
            // width) is 792 / 612. A missing or malformed size leaves AspectRatio at 0 and logs an
            // error.
            var size = parts.FirstOrDefault()?.Split('x');
            if (size?.Length == 2 && float.TryParse(size[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var width)
                && float.TryParse(size[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var height) && width > 0)
                AspectRatio = height / width;
            else
                App.Logger().Error("Failed to get aspect ratio from file name: " + ImagePath);
        }
    }
}
