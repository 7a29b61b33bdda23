/*
 * Base bindable item for selection lists. Each setter skips equal values and otherwise raises
 * PropertyChanged with its own property name, so views refresh only on real changes. String
 * properties compare ordinally, so a change of letter case counts as a change. Items start enabled
 * and selectable, unselected and without a notification dot. Subclasses reuse RaisePropertyChanged
 * to announce their own properties.
 */
using ChartBuilder.XForms.Controls;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class SelectableOption : ISelectableOption, INotifyPropertyChanged
    {
        #region Fields

        private string title;
        private string imageResource;
        private bool isSelected;
        private bool isEnabled;
        /// <summary>
        /// Initialized to true so items are selectable by default; isEnabled is set by the
        /// constructor instead.
        /// </summary>
        private bool isSelectable = true;
        private bool notificationDotVisible;

        #endregion

        #region Constructors

        /// <summary>
        /// This runs before any handler can subscribe, so it only sets the field. The
        /// three-argument constructor chains here so every item starts enabled.
        /// </summary>
        public SelectableOption() => IsEnabled = true;

        /// <summary>
        /// A null title or image is accepted and stored as is.
        /// </summary>
        public SelectableOption(string title, string imageResource, bool isSelected) : this()
        {
            Title = title;
            ImageResource = imageResource;
            IsSelected = isSelected;
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, System.StringComparison.Ordinal)) { return; }
                title = value;
                RaisePropertyChanged();
            }
        }

        public string ImageResource
        {
            get => imageResource;
            set
            {
                if (string.Equals(imageResource, value, System.StringComparison.Ordinal)) { return; }
                imageResource = value;
                RaisePropertyChanged();
            }
        }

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

        public bool NotificationDotVisible
        {
            get => notificationDotVisible;
            set
            {
                if (notificationDotVisible == value) { return; }
                notificationDotVisible = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// CallerMemberName fills in the calling property's name, and subclasses pass a name
        /// explicitly when they announce another property. The null-conditional call does nothing
        /// when no handler is subscribed.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion
    }
}
