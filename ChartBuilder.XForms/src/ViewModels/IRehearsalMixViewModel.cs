/*
 * Contract for an audio player view model. It exposes play state, waveform bytes, millisecond
 * durations for the reference track and the arrangement, and an observable section list. It also
 * offers asynchronous play and pause, a start and finish seek pair, and seeking by percent.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ChartBuilder.XForms.ViewModels.SelectionOptions;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IRehearsalMixViewModel : IViewModel 
    {
        bool IsPlaying { get; }

        bool IsCustomArrangement { get; }

        byte[] WaveformBytes { get; }

        long ReferenceTrackDurationMillis { get; }

        long ArrangementDurationMillis { get; }

        bool ShowOriginalWaveform { get; }

        bool SectionUpdateTrigger { get; }

        ObservableCollection<AudioSectionOption> Sections { get; }

        Task PlayPauseAsync();

        Task StartSeekAsync();

        Task FinishSeekAsync(bool force = false);

        Task SeekToPercentAsync(double percent);
    }
}
