/*
 * Holds one song of a setlist as bindable properties: its chart, arrangement, keys, language,
 * tempo, time signature, images and sections. Each setter uses SetProperty, which stores the value
 * and raises PropertyChanged only on a real change. Two properties are derived instead of stored.
 * ChartID picks between ContentID and ChartLanguageID by ContentType, and Arrangement falls back
 * to a default text when ArrangementID is 0. The setters of the values they depend on raise an
 * extra notification for them, so bound views stay current.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Resources;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ChartBuilder.Core.Domain
{
    public class SetlistSong
        : IIdentity<int>, INotifyPropertyChanged
    {
        int _chartLanguageId;
        int _selectedLanguageId;
        string _selectedLanguageName;
        int _id;           
        int _contentId;
        ChartContentType _contentType;           
        string _title;           
        string _artist;       
        int _arrangementId;           
        /// <summary>
        /// Starts at 1 rather than 0, so a song built without an explicit arrangement version
        /// reports version 1; every other numeric field starts at 0.
        /// </summary>
        int _arrangementVersion = 1;           
        string _arrangement;           
        string _albumUrl;
        bool _available;           
        int _order;           
        int _originalKeyID;           
        string _originalKey;           
        int _keyId;           
        string _key;           
        int _originalLanguageId;           
        int _version;           
        decimal _bpm;           
        bool _showPlaceholder;           
        int _timeID;           
        string _timeSignature;           
        string _imageUrlThumb;           
        string _imageUrlFull;           
        double _duration;           
        SongStatus _status;           
        List<SetlistSongSection> _sections;

        /// <summary>
        /// The list is assigned through the Sections setter, which raises PropertyChanged, but no
        /// handler can be attached yet, so nothing is notified. Sections is non-null on a new
        /// instance.
        /// </summary>
        public SetlistSong()
        {
            Sections = new List<SetlistSongSection>();
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        
        /// <summary>
        /// ChartID reads this value when ContentType is not CloudChart, so a change here is also
        /// announced as a ChartID change.
        /// </summary>
        public int ChartLanguageID
        {
            get => _chartLanguageId;
            set
            {
                if (SetProperty(ref _chartLanguageId, value))
                {
                    RaisePropertyChanged(nameof(ChartID));
                    return;
                }
            }
        }

        
        public int SelectedLanguageID
        {
            get => _selectedLanguageId;
            set => SetProperty(ref _selectedLanguageId, value);
        }

        
        public string SelectedLanguageName
        {
            get => _selectedLanguageName;
            set => SetProperty(ref _selectedLanguageName, value);
        }

        
        public int ID
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        
        /// <summary>
        /// ContentID becomes ChartID when ContentType is CloudChart, so its change is also announced for
        /// ChartID.
        /// </summary>
        public int ContentID
        {
            get => _contentId;
            set
            {
                if (SetProperty(ref _contentId, value))
                {
                    RaisePropertyChanged(nameof(ChartID));
                    return;
                }
            }
        }

        
        /// <summary>
        /// Switching the content type can change which field ChartID returns, so ChartID is
        /// announced as well.
        /// </summary>
        public ChartContentType ContentType
        {
            get => _contentType;
            set
            {
                if (SetProperty(ref _contentType, value))
                {
                    RaisePropertyChanged(nameof(ChartID));
                    return;
                }
            }
        }

        
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        
        public string Artist
        {
            get => _artist;
            set => SetProperty(ref _artist, value);
        }

        
        /// <summary>
        /// Arrangement's getter depends on this ID, so an ID change also notifies Arrangement;
        /// going from 0 to 5, for instance, turns the shown text from the default into the stored
        /// name.
        /// </summary>
        public int ArrangementID
        {
            get => _arrangementId;
            set
            {
                if (SetProperty(ref _arrangementId, value))
                {
                    RaisePropertyChanged(nameof(Arrangement));
                    return;
                }
            }
        }

        
        public int ArrangementVersion
        {
            get => _arrangementVersion;
            set => SetProperty(ref _arrangementVersion, value);
        }

        
        /// <summary>
        /// With ArrangementID 0 the getter returns AppResources.DefaultText and ignores
        /// _arrangement. The setter still stores and announces the value, which shows once the ID
        /// becomes nonzero.
        /// </summary>
        public string Arrangement
        {
            get
            {
                if (ArrangementID == 0)
                {
                    return AppResources.DefaultText;
                }

                return _arrangement;
            }
            set => SetProperty(ref _arrangement, value);
        }

        [Obsolete("replaced by ImageUrl[X] properties")]
        
        public string AlbumUrl
        {
            get => _albumUrl;
            set => SetProperty(ref _albumUrl, value);
        }


        
        public bool Available
        {
            get => _available;
            set => SetProperty(ref _available, value);
        }

        
        public int Order
        {
            get => _order;
            set => SetProperty(ref _order, value);
        }

        
        public int OriginalKeyID
        {
            get => _originalKeyID;
            set => SetProperty(ref _originalKeyID, value);
        }

        
        public string OriginalKey
        {
            get => _originalKey;
            set => SetProperty(ref _originalKey, value);
        }

        
        public int KeyID
        {
            get => _keyId;
            set => SetProperty(ref _keyId, value);
        }

        
        public string Key
        {
            get => _key;
            set => SetProperty(ref _key, value);
        }

        
        public int OriginalLanguageID
        {
            get => _originalLanguageId;
            set => SetProperty(ref _originalLanguageId, value);
        }

        
        public int Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }

        
        public decimal Bpm
        {
            get => _bpm;
            set => SetProperty(ref _bpm, value);
        }

        
        public bool ShowPlaceholder
        {
            get => _showPlaceholder;
            set => SetProperty(ref _showPlaceholder, value);
        }

        
        public int TimeID
        {
            get => _timeID;
            set => SetProperty(ref _timeID, value);
        }

        
        public string TimeSignature
        {
            get => _timeSignature;
            set => SetProperty(ref _timeSignature, value);
        }

        
        public string ImageUrlThumb
        {
            get => _imageUrlThumb;
            set => SetProperty(ref _imageUrlThumb, value);
        }

        
        public string ImageUrlFull
        {
            get => _imageUrlFull;
            set => SetProperty(ref _imageUrlFull, value);
        }

        
        public double Duration
        {
            get => _duration;
            set => SetProperty(ref _duration, value);
        }

        
        public SongStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        /// <summary>
        /// Computed on every read and has no setter. Example: with ContentID 42 and ChartLanguageID
        /// 7, it returns 42 when ContentType is CloudChart and 7 for any other type.
        /// </summary>
        public int ChartID
        {
            get
            {
                if (ContentType == ChartContentType.CloudChart)
                    return ContentID;

                return ChartLanguageID;
            }
        }

        /// <summary>
        /// SetProperty compares lists by reference, so assigning a new list raises PropertyChanged
        /// even if it holds the same items, while adding or removing items in the current list
        /// raises nothing.
        /// </summary>
        public List<SetlistSongSection> Sections
        {
            get => _sections;
            set => SetProperty(ref _sections, value);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Shared equality gate for all setters. The default comparer decides sameness: value
        /// equality for strings, decimal and enums, and reference equality for lists. The true
        /// result is what the dependent setters check before announcing ChartID or Arrangement.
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
