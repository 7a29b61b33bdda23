/*
 * Shows a waveform image rebuilt to follow an arrangement's sections, lays out one column of loop
 * and indicator views per section, and turns touches into seeks on the view model. Setting a
 * matching binding context hooks the view model's PropertyChanged, which drives UpdateWaveform and
 * UpdateSectionIndicators; both send their UI changes through the main thread. A theme-change
 * message recolours selected section boxes. The messenger registration made in the constructor and
 * the PropertyChanged handler stay in place until Dispose is called.
 */
using System;
using System.Threading.Tasks;
using ChartBuilder.Core;
using Color = Xamarin.Forms.Color;
using ChartBuilder.Core.Messages;
using ChartBuilder.XForms.Effects;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChartBuilder.Core.Utility;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class RehearsalMixSectionsView : Grid
    {
        private IRehearsalMixViewModel _viewModelValue;
        private bool _pausedOnPanStartValue;
        private double _waveformHeight;

        /// <summary>
        /// Wraps the backing field so a change raises OnPropertyChanged; setting the same instance
        /// again raises nothing.
        /// </summary>
        private IRehearsalMixViewModel _viewModel
        {
            get => _viewModelValue;
            set
            {
                if (object.Equals(_viewModelValue, value))
                    return;


                _viewModelValue = value;
                OnPropertyChanged(nameof(_viewModel));
            }
        }

        private bool _pausedOnPanStart
        {
            get => _pausedOnPanStartValue;
            set
            {
                if (_pausedOnPanStartValue == value)
                    return;


                _pausedOnPanStartValue = value;
                OnPropertyChanged(nameof(_pausedOnPanStart));
            }
        }

        public double WaveformHeight
        {
            get => _waveformHeight;
            set
            {
                if (_waveformHeight == value)
                    return;


                _waveformHeight = value;
                OnPropertyChanged(nameof(WaveformHeight));
            }
        }

        public RehearsalMixSectionsView()
        {
            InitializeComponent();

            // Registers with this view as recipient; Dispose removes the same handler, so a view
            // that is never disposed keeps receiving theme messages.
            App.Messenger.Register<ApplicationThemeChangedMessage>(this, HandleApplicationThemeChangedMessage);
        }

        /// <summary>
        /// Grid does not call this itself; the owner must call it to detach the messenger handler
        /// and the view model handler.
        /// </summary>
        public void Dispose()
        {
            App.Messenger.Unregister<ApplicationThemeChangedMessage>(this, HandleApplicationThemeChangedMessage);

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other kind of binding context is ignored, and the previously hooked view model
            // stays subscribed.
            if (BindingContext is IRehearsalMixViewModel vm)
            {
                // Unhooks the old view model first so its changes no longer redraw this view.
                if (_viewModel != null)
                    _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                _viewModel = vm;
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
                // Only the waveform is drawn here; section indicators are built later, when the
                // view model raises a property change.
                UpdateWaveform();
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // New waveform data or the trigger redraws both the image and the indicators,
                // while a Sections change rebuilds only the indicators.
                case nameof(IRehearsalMixViewModel.WaveformBytes):
                case nameof(IRehearsalMixViewModel.SectionUpdateTrigger):
                    UpdateWaveform();
                    UpdateSectionIndicators();
                    break;
                case nameof(IRehearsalMixViewModel.Sections):
                    UpdateSectionIndicators();
                    break;
            }
        }

        /// <summary>
        /// Decoding and drawing run on the calling thread; only the Source assignment is sent to
        /// the main thread.
        /// </summary>
        private void UpdateWaveform()
        {
            if (_viewModel?.WaveformBytes == null)
            {
                Device.BeginInvokeOnMainThread(() => _waveform.Source = null);
                return;
            }

            var originalBitmap = SKBitmap.Decode(_viewModel.WaveformBytes);

            // With ShowOriginalWaveform the decoded bitmap is shown as is, without rearranging it
            // by section.
            if (_viewModel.ShowOriginalWaveform == true)
            {
                Device.BeginInvokeOnMainThread(() => _waveform.Source = (SKBitmapImageSource)originalBitmap);
                return;
            }

            // Pixels per millisecond of the reference track. Example: a 1024 px image of a 262144
            // ms track gives 1/256 px/ms, so a 524288 ms arrangement gets a 2048 px target.
            var referencePixelToMillisecondRatio = (double)originalBitmap.Width / _viewModel.ReferenceTrackDurationMillis;

            var targetWidth = (int)(_viewModel.ArrangementDurationMillis * referencePixelToMillisecondRatio);
            var targetHeight = originalBitmap.Info.Size.Height;
            var offset = 0;

            var outputBitmap = new SKBitmap(targetWidth, targetHeight);
            using (var canvas = new SKCanvas(outputBitmap))
            {
                // Sections are drawn end to end in list order, each slice taken from the reference
                // at its StartMillis.
                for (var index = 0; index < _viewModel.Sections.Count; index++)
                {
                    var section = _viewModel.Sections[index];

                    // Example: start 65536 ms and length 32768 ms on the track above give start X
                    // 256, end X 384, a 128 px slice.
                    var referenceStartPercent = (double)section.StartMillis / _viewModel.ReferenceTrackDurationMillis;
                    var referenceStartX = (int)(originalBitmap.Info.Size.Width * referenceStartPercent);

                    var referenceEndMillis = section.StartMillis + section.LengthMillis;
                    var referenceEndPercent = (double)referenceEndMillis / _viewModel.ReferenceTrackDurationMillis;
                    var referenceEndX = (int)(originalBitmap.Info.Size.Width * referenceEndPercent);

                    var referenceSliceWidth = referenceEndX - referenceStartX;

                    var bitmapSubset = new SKBitmap();
                    originalBitmap.ExtractSubset(bitmapSubset,
                        SKRectI.Create(referenceStartX, 0, referenceSliceWidth, targetHeight));

                    // If nothing was extracted the section is skipped and adds no width, so later
                    // slices move left.
                    if (bitmapSubset.IsEmpty)
                    {
                        bitmapSubset.Dispose();
                        continue;
                    }

                    // Because the target width uses the same px/ms ratio, this width matches the
                    // source slice up to truncation; in the example 32768/524288 of 2048 is again
                    // 128 px.
                    var sectionPercent = (double)section.LengthMillis / _viewModel.ArrangementDurationMillis;
                    var targetSliceWidth = (int)(targetWidth * sectionPercent);
                    var resizedSubset = bitmapSubset.Resize(new SKSizeI(targetSliceWidth, targetHeight), SKFilterQuality.High);
                    // Resize may return null; the unscaled slice is then drawn instead.
                    if (resizedSubset != null)
                    {
                        bitmapSubset.Dispose();
                        bitmapSubset = resizedSubset;
                    }

                    canvas.DrawBitmap(bitmapSubset, offset, 0);

                    // The next slice starts where this one ended, using its drawn width.
                    offset += bitmapSubset.Width;
                    bitmapSubset.Dispose();
                }
            }

            // Only the source bitmap is disposed; the output bitmap becomes the image source.
            originalBitmap.Dispose();

            Device.BeginInvokeOnMainThread(() => _waveform.Source = (SKBitmapImageSource)outputBitmap);
        }

        /// <summary>
        /// Recolours only BoxView children bound to a selected AudioSectionOption, passing the
        /// section colour through its hex string.
        /// </summary>
        private void HandleApplicationThemeChangedMessage(ApplicationThemeChangedMessage message)
        {
            for (var index = 0; index < _sectionIndicators.Children.Count; index++)
            {
                var child = _sectionIndicators.Children[index]; 
                
                if (!(child.BindingContext is AudioSectionOption sectionVm) || sectionVm.IsSelected != true)
                    continue;
                
                if (child is BoxView boxView)
                    boxView.Color = Color.FromHex(sectionVm.Color.ToHexString());
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch on the main thread; clearing first drops the columns and
        /// views of the previous section list.
        /// </summary>
        private void UpdateSectionIndicators()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _sectionIndicators.Children.Clear();
                _sectionIndicators.ColumnDefinitions.Clear();

                if (_viewModel?.Sections != null)
                {
                    for (var index = 0; index < _viewModel.Sections.Count; index++)
                    {
                        var section = _viewModel.Sections[index];

                        // Star width weighted by WidthPercentage, so columns share the space in
                        // proportion to each other.
                        _sectionIndicators.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = new GridLength(section.WidthPercentage, GridUnitType.Star)
                        });

                        var loopView = new RehearsalMixSectionLoopView
                        {
                            BindingContext = section
                        };

                        // Row 0 holds the section's loop view and row 1 its indicator, both bound
                        // to the same section.
                        _sectionIndicators.Children.Add(loopView, index, 0);

                        var view = new RehearsalMixSectionIndicatorView
                        {
                            BindingContext = section
                        };

                        _sectionIndicators.Children.Add(view, index, 1);
                    }
                }
            });
        }

        /// <summary>
        /// Pressed starts a seek then seeks to the touch point, Moved keeps seeking, and release,
        /// exit or cancel ends the seek with false.
        /// </summary>
        private async void TouchEffect_TouchAction(object sender, TouchActionEventArgs args)
        {
            // Touches are ignored until a view model is set or when the sender is not a
            // VisualElement.
            if (_viewModel is not { } || sender is not VisualElement element) return;

            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    await _viewModel.StartSeekAsync();
                    await DoSeek(args, element);

                    break;
                case TouchActionType.Moved:
                    await DoSeek(args, element);

                    break;
                case TouchActionType.Released:
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:
                    await _viewModel.FinishSeekAsync(false);
                    break;
            }
        }

        Task DoSeek(TouchActionEventArgs e, VisualElement element)
        {
            // Fraction of the element's width at the touch point, e.g. X 150 on a 600 wide element
            // gives 0.25; it is not clamped here.
            var percent = e.Location.X / (element.Width);

            return _viewModel.SeekToPercentAsync(percent);
        }
    }
}
