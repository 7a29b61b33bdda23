/*
 * Wraps a library song in a view model with two flags that notify on change, so a bound list can
 * show whether the song is already in the setlist or is currently being added. Instances are built
 * from an existing LibrarySong through FromLibrarySong, which clones its data into this type. Each
 * setter raises PropertyChanged only when the value really changes.
 */
using System.ComponentModel;

using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.XForms.ViewModels
{
    public class SetlistBuilderLibrarySong : LibrarySong, INotifyPropertyChanged
    {
        /// <summary>
        /// These args never vary, so they are built once and shared by every instance and every
        /// raise.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsAddedToSetlistChangedArgs = new PropertyChangedEventArgs(nameof(IsAddedToSetlist));
        private static readonly PropertyChangedEventArgs IsBeingAddedToSetlistChangedArgs = new PropertyChangedEventArgs(nameof(IsBeingAddedToSetlist));

        private bool isAddedToSetlist;
        private bool isBeingAddedToSetlist;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAddedToSetlist
        {
            get => isAddedToSetlist;
            set
            {
                // This guard stops repeated equal assignments from raising events and causing
                // needless UI refreshes.
                if (isAddedToSetlist == value) return;
                isAddedToSetlist = value;
                OnPropertyChanged(IsAddedToSetlistChangedArgs);
            }
        }

        public bool IsBeingAddedToSetlist
        {
            get => isBeingAddedToSetlist;
            set
            {
                if (isBeingAddedToSetlist == value) return;
                isBeingAddedToSetlist = value;
                OnPropertyChanged(IsBeingAddedToSetlistChangedArgs);
            }
        }

        public static SetlistBuilderLibrarySong FromLibrarySong(LibrarySong song)
        {
            var setlistSong = song.CloneFrom<LibrarySong, SetlistBuilderLibrarySong>();

            return setlistSong;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no handler attached, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
