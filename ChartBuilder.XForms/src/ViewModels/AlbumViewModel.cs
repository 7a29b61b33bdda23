/*
 * View model for an album detail page. InitializeAsync reads an "AlbumID" argument and calls
 * FetchAlbumAsync, which loads the album through the service and sets Album, Songs and the summary
 * line that the page binds to. Two commands act on a single song: one sends a messenger request to
 * add it to a setlist, the other opens the chart preview page with arguments built from the song
 * and the loaded album.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Pages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core.Resources;

namespace ChartBuilder.XForms.ViewModels
{
    public class AlbumViewModel : FormsViewModel, IAlbumViewModel
    {
        /// <summary>
        /// Service used only by FetchAlbumAsync to load the album detail.
        /// </summary>
        readonly IDralalioService _dralalioService;


        public AlbumViewModel(
            IDralalioService dralalioService)
        {
            _dralalioService = dralalioService;

            AddToSetlistCommand = new RelayCommand<AlbumSong>(AddToSetlist);
            // The command takes a lambda that awaits the preview, so navigation runs
            // asynchronously from the command's synchronous Execute.
            PreviewSongChartCommand = new RelayCommand<AlbumSong>(async song => await PreviewAlbumSongChartAsync(song));
        }

        public ICommand AddToSetlistCommand { get; }


        public ICommand PreviewSongChartCommand { get; }

        AlbumDetail _album;
        public AlbumDetail Album
        {
            get => _album;
            set
            {
                if (Equals(_album, value)) { return; }
                _album = value;

                // ArtistBio is computed from Album, so the page has to be told that it changed as
                // well.
                RaisePropertyChanged(nameof(ArtistBio));
                RaisePropertyChanged(nameof(Album));
            }
        }

        public string ArtistBio 
            => Album?.ArtistBio?.Replace("\r\n\r\n<!-- read more -->", string.Empty);

        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            if (args != null && args.TryGetValue("AlbumID", out string argAlbumID))
            {
                // int.Parse throws if the argument is not a whole number, and the album is only
                // fetched when the key is present.
                int albumID = int.Parse(argAlbumID);
                await FetchAlbumAsync(albumID);
            }

            await base.InitializeAsync(args);
        }

        async Task FetchAlbumAsync(int albumID)
        {
            App.Logger(propertyName: nameof(FetchAlbumAsync)).Trace($"Fetch album detail [{albumID}]");

            var result = await _dralalioService.GetAlbumDetailAsync(albumID);
            // On failure Album and Songs keep their earlier values, which are null on a first
            // load.
            if (result.IsSuccess)
            {
                Album = result.Payload;
                Songs = Album?.Songs.AsObservableCollection();

            }

            // This runs even after a failed fetch; null parts become empty, so 12 songs by "X"
            // give "X · 12 " followed by the songs text.
            AlbumDetailText = $"{Album?.Artist} · {Songs?.Count} {AppResources.SongsText}";
        }

        string _albumDetailText;
        public string AlbumDetailText
        {
            get => _albumDetailText;
            set
            {
                if (string.Equals(_albumDetailText, value, StringComparison.Ordinal)) { return; }
                _albumDetailText = value;

                RaisePropertyChanged(nameof(AlbumDetailText));
            }
        }


        ObservableCollection<AlbumSong> _songs;
        public ObservableCollection<AlbumSong> Songs
        {
            get => _songs;
            private set
            {
                if (Equals(_songs, value)) { return; }
                _songs = value;

                RaisePropertyChanged(nameof(Songs));
            }
        }

        void AddToSetlist(AlbumSong albumSong)
        {
            // The song is built together with the current Album, so this relies on an album having
            // been loaded.
            var song = albumSong.AsSong(Album);
            App.Messenger.Send(new AddSongToSetlistRequestMessage(song));
        }

        async Task PreviewAlbumSongChartAsync(AlbumSong albumSong)
        {
            if (albumSong == null) { return; }

            var defaultSongLanguage = albumSong.Languages.DefaultSongLanguage();
            // With no default language, both the chart ID and the version fall back to 0.
            int chartLanguageID = defaultSongLanguage?.ChartLanguageID ?? 0;
            int songLanguageVersion = defaultSongLanguage?.Version ?? 0;

            var chartPreviewArgs = new ChartPreviewPageNavigationArgs(
                chartID: chartLanguageID,
                version: songLanguageVersion,
                ChartContentType.DralalioChart,
                isPlaceholder: albumSong.ShowPlaceholder || !(albumSong.HasChartAvailable && chartLanguageID != 0) || albumSong.Status == SongStatus.RemoteOnly,
                placeholderAlbumUrl: Album.ImageURLFull,
                placeholderSongID: albumSong.SongID,
                isSongContentBlocked: !albumSong.CanAddToSetlist)
                .ToNavigationArgs();

            await FormsApp.Navigation.NavigateToAsync("chartPreview", chartPreviewArgs, false);
        }
    }
}
