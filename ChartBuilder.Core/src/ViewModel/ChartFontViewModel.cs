/*
 * Bindable option for one chart font size that holds the enum value, a selection flag and the
 * point size derived from it. Each setter returns early when the value is unchanged, so MVVM Light
 * raises PropertyChanged only for real changes.
 */
using ChartBuilder.Core.Enum;
using GalaSoft.MvvmLight;

namespace ChartBuilder.Core.ViewModel
{
    public class ChartFontViewModel : ViewModelBase
    {
        private ChartFontSize _chartFontSize;
        private bool _isSelected;
        private float _fontSize;

        public ChartFontSize ChartFontSize
        {
            get
            {
                return _chartFontSize;
            }
            set
            {
                if (_chartFontSize == value)
                {
                    return;
                }

                _chartFontSize = value;
                RaisePropertyChanged();
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged();
            }
        }

        public float FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                if (_fontSize == value)
                {
                    return;
                }

                _fontSize = value;
                RaisePropertyChanged();
            }
        }

        public ChartFontViewModel(ChartFontSize chartFontSize)
        {
            ChartFontSize = chartFontSize;
            // False is already the default, so this assignment raises no notification.
            IsSelected = false;
            // The size is 15 times the scale that Constants.ChartFontScales gives for this enum
            // value; a scale of 1.2 would give 18.
            FontSize = 15f * Constants.ChartFontScales[chartFontSize];
        }
    }
}
