/*
 * Bindable entry that pairs a key with a fret value and adds a selection flag. Key and Value are
 * set only in the constructor, and IsSelected is the only property other code can change; it
 * notifies only when its value actually changes.
 */
using GalaSoft.MvvmLight;

namespace ChartBuilder.Core.ViewModel
{
    public class FretViewModel : ViewModelBase
    {
        private bool _isSelected;
        private string _key;
        private string _value;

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

        public string Key
        {
            get
            {
                return _key;
            }
            private set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so passing a
                // null key leaves the field untouched and raises nothing.
                if (string.Equals(_key, value))
                {
                    return;
                }

                _key = value;
                RaisePropertyChanged();
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            private set
            {
                if (string.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                RaisePropertyChanged();
            }
        }

        public FretViewModel(string key, string fret)
        {
            Key = key;
            Value = fret;
            IsSelected = false;
        }
    }
}
