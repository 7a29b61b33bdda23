/*
 * Holds one selectable option (its ID, title, selection state and a local-change flag) as a
 * bindable view model. Each setter stores a new value and raises PropertyChanged only when the
 * value actually differs from the current one.
 */
using GalaSoft.MvvmLight;
using System;

namespace ChartBuilder.XForms.ViewModels
{
    public class ItemOptionViewModelBase : ViewModelBase
    {
        int id;
        public int ID
        {
            get => id;
            set
            {
                if (id == value)
                    return;

                id = value;
                RaisePropertyChanged(nameof(ID));
            }
        }

        string title;
        public string Title
        {
            get => title;
            set
            {
                // Ordinal comparison is case-sensitive, so changing "a" to "A" counts as a change
                // and raises a notification.
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;

                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }


        bool hasLocalChanges;
        public bool HasLocalChanges
        {
            get => hasLocalChanges;
            set
            {
                if (hasLocalChanges == value)
                    return;

                hasLocalChanges = value;
                RaisePropertyChanged(nameof(HasLocalChanges));
            }
        }



        public ItemOptionViewModelBase(int id, string title, bool isSelected, bool hasLocalChanges)
        {
            // Assigning through the setters means a value equal to the default (0, null or false)
            // raises no notification. Any other value raises one during construction.
            ID = id;
            Title = title;
            IsSelected = isSelected;
            HasLocalChanges = hasLocalChanges;
        }

    }
}
