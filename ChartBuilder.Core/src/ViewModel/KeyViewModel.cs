/*
 * Bindable description of one musical key for selection lists: an integer ID, the key's display
 * text, flags saying whether it has a sharp or a flat form, and a selection state. Every property
 * except IsSelected has a private setter and is assigned once in the constructor. Each setter
 * skips unchanged values, so PropertyChanged fires only on real changes.
 */
using GalaSoft.MvvmLight;

namespace ChartBuilder.Core.ViewModel
{
    public class KeyViewModel : ViewModelBase
    {
        private bool _isSelected;
        private bool _hasSharp;
        private bool _hasFlat;
        private int _id;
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

        public bool HasSharp
        {
            get
            {
                return _hasSharp;
            }
            private set
            {
                if (_hasSharp == value)
                {
                    return;
                }

                _hasSharp = value;
                RaisePropertyChanged();
            }
        }

        public bool HasFlat
        {
            get
            {
                return _hasFlat;
            }
            private set
            {
                if (_hasFlat == value)
                {
                    return;
                }

                _hasFlat = value;
                RaisePropertyChanged();
            }
        }

        public int ID
        {
            get
            {
                return _id;
            }
            private set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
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

        public KeyViewModel(int id, string key, bool hasSharp, bool hasFlat)
        {
            // The fields start at 0, null and false, so constructing with ID 0, a null key or
            // false flags raises no notification for those properties; no handler could be
            // attached yet in any case.
            ID = id;
            Value = key;
            HasSharp = hasSharp;
            HasFlat = hasFlat;
            IsSelected = false;
        }
    }
}
