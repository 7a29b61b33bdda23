// Stand-ins for the Android head's audio (ChartBuilder.XForms.Droid): the rehearsal-mix download and decoding, a player with no sound card, the media controls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ChartBuilder.Core;
using ChartBuilder.Core.API;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using Xamarin.Essentials;

namespace ChartBuilder.Host
{
    public class RehearsalMixFileService : IRehearsalMixFileService
    {
        private readonly IRehearsalMixAPI _rehearsalMixApi;

        public RehearsalMixFileService(IRehearsalMixAPI rehearsalMixApi)
        {
            _rehearsalMixApi = rehearsalMixApi;
        }

        // Downloads the mix, then keeps only its samples (16-bit PCM) in the file, as the phone's decoder does.
        public async Task<(bool success, int exceptionBytes)> DownloadFileAsync(string url, string path, IProgress<double> progress, CancellationToken cancellationToken)
        {
            var sampleRate = 0;
            var success = await _rehearsalMixApi.DownloadAsync(url, path, new Progress<double>(p => progress?.Report(p / 2)), cancellationToken);
            if (success)
            {
                var (decodedSampleRate, samples) = ReadWav(File.ReadAllBytes(path));
                if (samples != null && samples.Length > 0 && decodedSampleRate > 0)
                {
                    sampleRate = decodedSampleRate;
                    File.WriteAllBytes(path, samples);
                    progress?.Report(1);
                }
                else
                {
                    success = false;
                    File.Delete(path);
                }
            }
            return (success, sampleRate);
        }

        // The sample rate and data of a PCM WAV file; (0, null) for anything else.
        private static (int, byte[]) ReadWav(byte[] file)
        {
            if (file.Length < 12 || Encoding.ASCII.GetString(file, 0, 4) != "RIFF" || Encoding.ASCII.GetString(file, 8, 4) != "WAVE")
                return (0, null);
            var sampleRate = 0;
            for (var offset = 12; offset + 8 <= file.Length;)
            {
                var id = Encoding.ASCII.GetString(file, offset, 4);
                var size = Math.Min(BitConverter.ToInt32(file, offset + 4), file.Length - offset - 8);
                if (id == "fmt ")
                    sampleRate = BitConverter.ToInt32(file, offset + 12);
                else if (id == "data")
                    return (sampleRate, file.Skip(offset + 8).Take(size).ToArray());
                offset += 8 + size + (size & 1);
            }
            return (0, null);
        }

        // The phone clears its web view's cache once after an upgrade from an old build; there is no web view here.
        public void CleanUpJSRMixFiles()
        {
            int.TryParse(VersionTracking.PreviousBuild, out var previousVersion);
            if (previousVersion < 24000 && VersionTracking.IsFirstLaunchForCurrentBuild)
                App.Logger().Trace("No web view cache to clean up here");
        }
    }

    // Plays nothing aloud: the playhead moves with the clock through the sections in their order.
    public class AudioPlayer : IAudioPlayer
    {
        private const int BytesPerSample = 2;
        private readonly object _lock = new object();
        private readonly Stopwatch _clock = new Stopwatch();
        private List<long> _sectionLengths = new List<long>();
        private long _fileMillis;
        private long _startPosition;
        private bool _showAsPlaying;
        private Timer _timer;

        public event Action SectionLooped;
        public event Action PlaybackCompleted;

        public bool Looping { get; set; }

        public bool IsPlaying => _clock.IsRunning || _showAsPlaying;

        public long PlayheadPosition
        {
            get { lock (_lock) return Math.Min(_startPosition + _clock.ElapsedMilliseconds, Length); }
        }

        public int CurrentSectionIndex => SectionAt(PlayheadPosition);

        private long Length => _sectionLengths.Count > 0 ? _sectionLengths.Sum() : _fileMillis;

        public Task PrepareAsync(string file, int sampleRate, IReadOnlyList<AudioSection> sections)
        {
            UpdateSections(sections);
            return LoadFileAsync(file, sampleRate);
        }

        public Task LoadFileAsync(string file, int sampleRate)
        {
            _fileMillis = sampleRate > 0 ? new FileInfo(file).Length / BytesPerSample * 1000 / sampleRate : 0;
            return Task.CompletedTask;
        }

        public Task PlayAsync()
        {
            lock (_lock)
            {
                _showAsPlaying = false;
                if (PlayheadPosition >= Length)
                    Restart(0);
                _clock.Start();
                _timer = _timer ?? new Timer(_ => Tick(), null, 50, 50);
            }
            return Task.CompletedTask;
        }

        public Task PauseAsync(bool showAsPlaying = false)
        {
            lock (_lock)
            {
                Restart(PlayheadPosition);
                _showAsPlaying = showAsPlaying;
                _timer?.Dispose();
                _timer = null;
            }
            return Task.CompletedTask;
        }

        public Task SeekAsync(int sectionIndex, long position)
        {
            lock (_lock)
            {
                var running = _clock.IsRunning;
                Restart(_sectionLengths.Take(sectionIndex).Sum() + position);
                if (running)
                    _clock.Start();
            }
            return Task.CompletedTask;
        }

        public void Reset()
        {
            PauseAsync();
            lock (_lock)
            {
                Restart(0);
                _sectionLengths = new List<long>();
                _fileMillis = 0;
                Looping = false;
            }
        }

        public void UpdateSections(IEnumerable<AudioSection> audioSections)
        {
            lock (_lock)
                _sectionLengths = audioSections.Select(s => s.EndMillis - s.StartMillis).ToList();
        }

        // A section added or removed before the current one moves the playhead with the current section.
        public void UpdateSections(IEnumerable<AudioSection> audioSections, int sectionUpdateIndex, bool wasSectionAdded)
        {
            lock (_lock)
            {
                var position = PlayheadPosition;
                var current = SectionAt(position);
                var offset = position - _sectionLengths.Take(current).Sum();
                UpdateSections(audioSections);
                if (sectionUpdateIndex <= current)
                    current = Math.Max(0, current + (wasSectionAdded ? 1 : sectionUpdateIndex < current ? -1 : 0));
                var running = _clock.IsRunning;
                Restart(_sectionLengths.Take(current).Sum() + (current < _sectionLengths.Count ? Math.Min(offset, _sectionLengths[current]) : 0));
                if (running)
                    _clock.Start();
            }
        }

        private void Tick()
        {
            Action raise = null;
            lock (_lock)
            {
                var position = _startPosition + _clock.ElapsedMilliseconds;
                var section = SectionAt(_startPosition);
                var sectionEnd = _sectionLengths.Take(section + 1).Sum();
                if (Looping && section < _sectionLengths.Count && position >= sectionEnd)
                {
                    Restart(sectionEnd - _sectionLengths[section]);
                    _clock.Start();
                    raise = SectionLooped;
                }
                else if (position >= Length)
                {
                    Restart(Length);
                    _timer?.Dispose();
                    _timer = null;
                    raise = PlaybackCompleted;
                }
                else if (SectionAt(position) != section)
                {
                    // the next section starts: count from it, so a loop set now repeats it
                    Restart(position);
                    _clock.Start();
                }
            }
            raise?.Invoke();
        }

        private void Restart(long position)
        {
            _clock.Reset();
            _startPosition = Math.Max(0, Math.Min(position, Length));
        }

        private int SectionAt(long position)
        {
            long end = 0;
            for (var i = 0; i < _sectionLengths.Count; i++)
            {
                end += _sectionLengths[i];
                if (position < end)
                    return i;
            }
            return Math.Max(0, _sectionLengths.Count - 1);
        }
    }

    // No lock screen or notification shade: the status is kept for the log, no media button ever presses.
    public class AudioControls : IAudioControls
    {
        public event EventHandler<AudioControlsEvent> AudioControlEvent;

        public void UpdateStatus(int songID, string artist, string title, bool isPlaying, double durationSeconds, double elapsedSeconds, float playbackSpeed, string albumArtFilePath, bool forceImageUpdate = false) =>
            App.Logger().Trace($"Now {(isPlaying ? "playing" : "paused")}: {artist} - {title} {elapsedSeconds:0}/{durationSeconds:0}s");

        public void UpdateStatus(int songID, string artist, string title, bool isPlaying, double durationSeconds, double elapsedSeconds, float playbackSpeed, Stream albumArtStream, bool forceImageUpdate = false) =>
            UpdateStatus(songID, artist, title, isPlaying, durationSeconds, elapsedSeconds, playbackSpeed, (string)null, forceImageUpdate);

        public void Reset()
        {
        }
    }
}
