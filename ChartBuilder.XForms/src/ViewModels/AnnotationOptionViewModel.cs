/*
 * View model for one selectable annotation option. It stores a version number next to the ID,
 * title and flags that it passes to ItemOptionViewModelBase, and it has a syncing flag. Both
 * setters raise a change notification only when the value actually changes.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public class AnnotationOptionViewModel : ItemOptionViewModelBase
    {
        public AnnotationOptionViewModel(int id, string title, int version, bool isSelected = false, bool hasLocalChanges = false)
            : base(id, title, isSelected, hasLocalChanges)
        {
            Version = version;
        }


        int _version;
        public int Version
        {
            get => _version;
            set
            {
                if (_version == value) { return; }
                _version = value;

                RaisePropertyChanged(nameof(Version));
            }
        }

        /// <summary>
        /// Backing field for IsSyncing, despite its different name.
        /// </summary>
        bool _isFetching;
        public bool IsSyncing
        {
            get => _isFetching;
            set
            {
                if (_isFetching == value) { return; }
                _isFetching = value;

                RaisePropertyChanged(nameof(IsSyncing));
            }
        }
    }
}
