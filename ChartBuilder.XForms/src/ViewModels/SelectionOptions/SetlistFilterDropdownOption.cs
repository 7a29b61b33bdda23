/*
 * Makes a setlist filter usable as a dropdown item. It inherits its name, date range and filter
 * option from its base class. Since C# allows one base class, it implements the selection-list
 * contract itself rather than inheriting SelectableOption. Title mirrors Name and there is no
 * image. The selection flags repeat the skip-if-equal notification pattern of SelectableOption.
 */
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class SetlistFilterDropdownOption : SetlistListFilterOption, ISelectableOption, INotifyPropertyChanged
    {
        private bool isSelected;
        private bool isEnabled;
        /// <summary>
        /// Starts true, so the item can be selected until told otherwise.
        /// </summary>
        private bool isSelectable = true;

        public SetlistFilterDropdownOption(string name,
            DateTime startDate,
            DateTime endDate,
            SetlistFilterOption option)
            : base(name, startDate, endDate, option)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title => Name;
        public string ImageResource => null;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) { return; }
                isSelected = value;
                RaisePropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) { return; }
                isEnabled = value;
                RaisePropertyChanged();
            }
        }

        public bool IsSelectable
        {
            get => isSelectable;
            set
            {
                if (isSelectable == value) { return; }
                isSelectable = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raises this class's own PropertyChanged event; CallerMemberName supplies the name of the
        /// property whose setter calls it.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
