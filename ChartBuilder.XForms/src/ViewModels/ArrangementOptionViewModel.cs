/*
 * View model for one arrangement in a selectable item list, adding a version number and a
 * downloaded flag to the shared item-option base.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public class ArrangementOptionViewModel : ItemOptionViewModelBase
    {
        private int _version;
        private bool _isDownloaded;

        /// <summary>
        /// isSelected defaults to false, so callers pass it only to preselect the arrangement.
        /// </summary>
        public ArrangementOptionViewModel(int id, string title, int version, bool isDownloaded, bool isSelected = false)
            : base(id, title, isSelected, false)
        {
            Version = version;
            IsDownloaded = isDownloaded;
        }

        public int Version
        {
            get => _version;
            set => Set(ref _version, value);
        }

        public bool IsDownloaded
        {
            get => _isDownloaded;
            set => Set(ref _isDownloaded, value);
        }
    }
}
