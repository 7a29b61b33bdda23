/*
 * Extends the account menu item with an internal-only flag, an image resource name and an
 * accent-text flag, and each raises a property change only when its value actually changes.
 * UpdateVisibility turns the internal-only flag into the base class's IsHidden for the current
 * user.
 */
using System.ComponentModel;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.ViewModel;

namespace ChartBuilder.XForms.ViewModels
{
    public class FormsAccountMenuItem : AccountMenuItem
    {
        bool _isInternalOnly;
        string _imageResourceName;
        bool _accentColorText;

        /// <summary>
        /// isInternalQaOnly feeds IsInternalOnly, but setting it does not touch IsHidden until
        /// UpdateVisibility is called; showRecommended goes to the base constructor.
        /// </summary>
        public FormsAccountMenuItem(string title, AccountMenuOption option, string resourceImage = null, bool isInternalQaOnly = false, bool accentColorText = false, bool showRecommended = false)
            : base(title, option, showRecommended)
        {
            IsInternalOnly = isInternalQaOnly;
            ImageResourceName = resourceImage;
            AccentColorText = accentColorText;
        }

        public bool IsInternalOnly
        {
            get => _isInternalOnly;
            set
            {
                if (_isInternalOnly == value) return;
                _isInternalOnly = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsInternalOnly)));
            }
        }

        public string ImageResourceName
        {
            get => _imageResourceName;
            set
            {
                // The comparison is ordinal, so names that differ only in letter case count as a
                // change.
                if (string.Equals(_imageResourceName, value, System.StringComparison.Ordinal)) return;
                _imageResourceName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ImageResourceName)));
            }
        }

        public bool AccentColorText
        {
            get => _accentColorText;
            set
            {
                if (_accentColorText == value) return;
                _accentColorText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AccentColorText)));
            }
        }

        /// <summary>
        /// The item is hidden only when it is internal-only and the user is not internal:
        /// IsInternalOnly true with isInternalUser false gives IsHidden true, and every other
        /// combination gives false. Call this again after either input changes.
        /// </summary>
        public void UpdateVisibility(bool isInternalUser)
        {
            IsHidden = IsInternalOnly && !isInternalUser;
        }
    }
}
