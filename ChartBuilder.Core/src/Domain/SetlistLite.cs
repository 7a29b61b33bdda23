/*
 * Holds a setlist's summary values as bindable properties, so a view bound to an instance updates
 * when one of them changes. Every property setter goes through SetProperty, which stores the value
 * and raises PropertyChanged with the property's name, but only when the new value differs from
 * the stored one. The Songs and TeamMembers lists are created once in the constructor and exposed
 * read-only, so their contents change in place and those changes raise no notification.
 */
using ChartBuilder.Core.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ChartBuilder.Core.Domain
{
    public class SetlistLite
        : IIdentity<int>, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields are written only through SetProperty so that each change is reported
        /// once; assigning a field directly skips the notification.
        /// </summary>
        int _id;
        string _title;
        DateTime _setlistDate;
        int _version;
        bool _newVersionAvailable;
        string _newVersionChangeNote;
        bool _setlistDeletedInCloud;
        bool _isPinned;
        int _songCount;
        double _duration;
        string _changeNote;
        bool _hasLocalChanges;
        bool _isDemoSetlist;
        bool _isSyncedToPlayback;
        bool _projected;
        bool _streamed;
        bool _reported;
        int _serviceTypeId;
        bool _isSetlistOffline;

        /// <summary>
        /// Creating both lists here means Songs and TeamMembers are never null on a new instance,
        /// so code reading them need not check.
        /// </summary>
        public SetlistLite()
           : base()
        {
            Songs = new List<SetlistSongLite>();
            TeamMembers = new List<SetlistTeamMember>();
        }

        /// <summary>
        /// The field: target puts NonSerialized on the event's backing field, so serializers that
        /// honor it do not carry subscribed handlers along with the data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        
        public int ID
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }


        
        public string Title
        {

            get => _title;

            set => SetProperty(ref _title, value);
        }


        
        public DateTime SetlistDate
        {
            get => _setlistDate;
            set => SetProperty(ref _setlistDate, value);
        }


        
        public int Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }


        
        public bool NewVersionAvailable
        {
            get => _newVersionAvailable;
            set => SetProperty(ref _newVersionAvailable, value);
        }


        
        public string NewVersionChangeNote
        {
            get => _newVersionChangeNote;
            set => SetProperty(ref _newVersionChangeNote, value);
        }


        
        public bool SetlistDeletedInCloud
        {
            get => _setlistDeletedInCloud;
            set => SetProperty(ref _setlistDeletedInCloud, value);
        }

        
        public bool IsPinned
        {
            get => _isPinned;
            set => SetProperty(ref _isPinned, value);
        }


        
        /// <summary>
        /// SongCount is stored on its own and is not computed from Songs, so the two can disagree
        /// unless the code filling this object sets both.
        /// </summary>
        public int SongCount
        {
            get => _songCount;
            set => SetProperty(ref _songCount, value);
        }


        
        public double Duration
        {
            get => _duration;
            set => SetProperty(ref _duration, value);
        }

        
        public string ChangeNote
        {
            get => _changeNote;
            set => SetProperty(ref _changeNote, value);
        }

        /// <summary>
        /// With no setter, the list instance itself cannot be replaced; adding or removing songs
        /// changes this same list and raises no PropertyChanged, so a bound view is not told about
        /// those changes.
        /// </summary>
        public List<SetlistSongLite> Songs { get; }


        public List<SetlistTeamMember> TeamMembers { get; }

        
        public bool HasLocalChanges
        {
            get => _hasLocalChanges;
            set => SetProperty(ref _hasLocalChanges, value);
        }
        
        public bool IsDemoSetlist
        {
            get => _isDemoSetlist;
            set => SetProperty(ref _isDemoSetlist, value);
        }


        
        public bool IsSyncedToPlayback
        {
            get => _isSyncedToPlayback;
            set => SetProperty(ref _isSyncedToPlayback, value);
        }

        public bool Projected
        {
            get => _projected;
            set => SetProperty(ref _projected, value);
        }

        
        public bool Streamed
        {
            get => _streamed;
            set => SetProperty(ref _streamed, value);
        }

        
        public bool Reported
        {
            get => _reported;
            set => SetProperty(ref _reported, value);
        }

        
        public int ServiceTypeID
        {
            get => _serviceTypeId;
            set => SetProperty(ref _serviceTypeId, value);
        }

        
        public bool IsSetlistOffline
        {
            get => _isSetlistOffline;
            set => SetProperty(ref _isSetlistOffline, value);
        }

        /// <summary>
        /// Protected so a subclass can raise notifications too; the null-conditional call reads the
        /// handler once and does nothing when no one is subscribed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so Title's setter
        /// raises "Title". The default equality comparer decides whether anything changed: strings
        /// compare by value, so setting the same text again returns false and raises nothing. The
        /// true or false result lets callers raise extra notifications for values derived from this
        /// one.
        /// </summary>
        bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
