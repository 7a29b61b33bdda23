/*
 * Wraps a domain Organization with two change-notifying flags for the selection list: IsSelected
 * marks the active organization and IsBusySelecting marks one that is being switched to.
 * FromDomainModel copies the ID, title, image URL and owner ID into a new instance, leaving the
 * source object unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.XForms.ViewModels
{
    public class SelectableOrganization : Organization, INotifyPropertyChanged
    {
        public SelectableOrganization(int id, string title, string imageUrl, int ownerUserID, bool isSelected) : base(id, title, imageUrl, ownerUserID)
        {
            IsSelected = isSelected;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isSelected;
        public bool IsSelected 
        {
            get => _isSelected;
            set
            {
                // Assigning the current value again raises no event, which holds for both flags.
                if (_isSelected == value) return;

                _isSelected = value;
                OnPropertyChanged();
            }
        }

        private bool _isBusySelecting;
        public bool IsBusySelecting 
        { 
            get => _isBusySelecting;
            set
            {
                if (_isBusySelecting == value) return;

                _isBusySelecting = value;
                OnPropertyChanged();
            }
        }

        public static SelectableOrganization FromDomainModel(Organization organization, bool isSelected)
        {
            return new SelectableOrganization(organization.ID, organization.Title, organization.ImageUrl, organization.OwnerUserID, isSelected);
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters need not pass it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
