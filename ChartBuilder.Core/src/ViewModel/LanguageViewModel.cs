/*
 * Bindable wrapper around a Language domain object for selection lists. It copies the object's ID,
 * abbreviation and full name into private-set properties and adds a selection flag, which is the
 * only value other code can change.
 */
using ChartBuilder.Core.Domain;
using GalaSoft.MvvmLight;

namespace ChartBuilder.Core.ViewModel
{
    public class LanguageViewModel : ViewModelBase
    {
        private bool _isSelected;
        private int _id;
        private string _abbreviation;
        private string _fullName;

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

        public string Abbreviation
        {
            get
            {
                return _abbreviation;
            }
            private set
            {
                if (string.Equals(_abbreviation, value))
                {
                    return;
                }

                _abbreviation = value;
                RaisePropertyChanged();
            }
        }

        public string DisplayName
        {
            get
            {
                return _fullName;
            }
            private set
            {
                // DisplayName is stored in _fullName. The equality check is ordinal and treats two
                // nulls as equal, so an unchanged or null-to-null assignment raises nothing.
                if (string.Equals(_fullName, value))
                {
                    return;
                }

                _fullName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Values are copied once, so later changes to the Language object do not show up here, and
        /// passing a null language throws NullReferenceException on the first member access.
        /// </summary>
        public LanguageViewModel(Language language)
        {
            ID = language.ID;
            Abbreviation = language.Abbreviation;
            DisplayName = language.FullName;
            IsSelected = false;
        }
    }
}
