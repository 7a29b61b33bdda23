using ChartBuilder.Core.Enum;
using ChartBuilder.Core.ViewModel;

namespace ChartBuilder.XForms.ViewModels
{
    public class FormsAccountMenuItem : AccountMenuItem
    {
        bool _isInternalOnly;
        string _imageResourceName;
        bool _accentColorText;

        public FormsAccountMenuItem(string title, AccountMenuOption option, string imageResourceName, bool isInternalOnly = false, bool accentColorText = false, bool showRecommended = false)
            : base(title, option, showRecommended)
        {
            IsInternalOnly = isInternalOnly;
            ImageResourceName = imageResourceName;
            AccentColorText = accentColorText;
        }

        public bool IsInternalOnly
        {
            get => _isInternalOnly;
            set
            {
                if (_isInternalOnly == value) return;
                _isInternalOnly = value;
                RaisePropertyChanged();
            }
        }

        public string ImageResourceName
        {
            get => _imageResourceName;
            set
            {
                if (string.Equals(_imageResourceName, value, System.StringComparison.Ordinal)) return;
                _imageResourceName = value;
                RaisePropertyChanged();
            }
        }

        public bool AccentColorText
        {
            get => _accentColorText;
            set
            {
                if (_accentColorText == value) return;
                _accentColorText = value;
                RaisePropertyChanged();
            }
        }

        public void UpdateVisibility(bool isInternalUser)
        {
            IsHidden = IsInternalOnly && !isInternalUser;
        }
    }
}
