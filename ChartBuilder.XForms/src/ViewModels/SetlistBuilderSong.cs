/*
 * Extends Song for the set-list builder list with two bindable flags, one for an add in progress
 * and one for a just-finished add, each raising PropertyChanged only when its value actually
 * changes.
 */
using System.ComponentModel;
using ChartBuilder.Core.Domain;
using PropertyChanged;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.XForms.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public class SetlistBuilderSong : Song, INotifyPropertyChanged
    {
        /// <summary>
        /// The view model sets these around an add and clears the added flag about a second later.
        /// </summary>
        private bool _isAddedToSetlist;
        private bool _isBeingAddedToSetlist;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAddedToSetlist
        {
            get { return _isAddedToSetlist; }
            set
            {
                if (_isAddedToSetlist == value)
                    return;

                _isAddedToSetlist = value;
                OnPropertyChanged(nameof(IsAddedToSetlist));
            }
        }

        public bool IsBeingAddedToSetlist
        {
            get { return _isBeingAddedToSetlist; }
            set
            {
                if (_isBeingAddedToSetlist == value)
                    return;

                _isBeingAddedToSetlist = value;
                OnPropertyChanged(nameof(IsBeingAddedToSetlist));
            }
        }


        /// <summary>
        /// Converts a Song from the service into this type through CloneFrom, so each result can
        /// carry the add-state flags.
        /// </summary>
        public static SetlistBuilderSong FromSong(Song song)
        {
            return song.CloneFrom<Song, SetlistBuilderSong>();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
