/*
 * Decodes the first track of an audio file into one byte array by driving an asynchronous
 * MediaCodec on its own HandlerThread, with a MediaExtractor feeding it. Each Decode attempt
 * builds a fresh codec and AudioDecoderCallback, which packs several extractor samples into each
 * input buffer, collects output chunks and joins them at end of stream. The number of samples per
 * buffer is tuned across runs through Preferences. Successes push it up, while a failure backs it
 * off and Decode calls itself again. A count of zero ends with an empty array.
 */
using Android.Media;
using Android.OS;
using Android.Runtime;
using ChartBuilder.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Droid.Audio
{
    public class AudioDecoder
    {
        public const int FRAME_SIZE = 4; // two 16 bit samples (left and right channels) = 32 bits = 4 bytes
        /// <summary>
        /// Last count used, saved on success; when it is present and no optimal value is stored,
        /// the device is still being tuned.
        /// </summary>
        private const string TIMES_TO_FILL_BUFFER_KEY = "android_audio_decoder_times_to_fill_buffer";
        /// <summary>
        /// One below the first count that failed while tuning; once this is stored, tuning stops.
        /// </summary>
        private const string OPTIMAL_TIMES_TO_FILL_BUFFER_KEY = "android_audio_decoder_optimal_times_to_fill_buffer";
        private const int DEFAULT_TIMES_TO_FILL_BUFFER = 32;
        private const int DEFAULT_SAMPLE_RATE = 44100;

        private MediaExtractor _extractor { get; set; }
        private long _duration { get; set; }
        private int _timesToFillBuffer { get; set; }
        private bool _optimizingTimesToFillBuffer { get; set; }

        public AudioDecoder(string file)
        {
            _extractor = new MediaExtractor();
            _extractor.SetDataSource(file);
            _extractor.SelectTrack(0);
            var trackFormat = _extractor.GetTrackFormat(0);
            _duration = trackFormat.TryGetLong(MediaFormat.KeyDurationUs, 0);

            // Below Android Q the TryGet helpers are used; from Q on, MediaFormat's GetInteger
            // overload with a default is called.
            if ((int)Android.OS.Build.VERSION.SdkInt < (int)BuildVersionCodes.Q)
            {
                SampleRate = trackFormat.TryGetInteger(MediaFormat.KeySampleRate, DEFAULT_SAMPLE_RATE);
                // The delay is stored in bytes, not frames, so 100 frames becomes 400.
                EncoderDelay = trackFormat.TryGetInteger("encoder-delay", 0) * FRAME_SIZE;
            }
            else
            {
                SampleRate = trackFormat.GetInteger(MediaFormat.KeySampleRate, DEFAULT_SAMPLE_RATE);
                EncoderDelay = trackFormat.GetInteger("encoder-delay", 0) * FRAME_SIZE;
            }

            InitTimesToFillBuffer();
        }

        public int SampleRate { get; }
        public int EncoderDelay { get; }

        public void Decode(IProgress<double> progress, Action<byte[]> onComplete)
        {
            // Each attempt creates and configures its own codec, while the extractor is reused
            // and, after an error, rewound before the retry.
            var format = _extractor.GetTrackFormat(0);
            var codec = MediaCodec.CreateDecoderByType(format.GetString(MediaFormat.KeyMime));
            codec.Configure(format, null, null, MediaCodecConfigFlags.None);

            // Codec callbacks run on this thread's looper, and every outcome quits it.
            var handlerThread = new HandlerThread("audio decoder");
            handlerThread.Start();
            var handler = new Handler(handlerThread.Looper);

            var callback = new AudioDecoderCallback(
                _extractor, _duration, _timesToFillBuffer, progress,
                onComplete: bytes =>
                {
                    // A success while tuning raises the count by one for the next decoder
                    // instance, and the count is saved either way. Starting from 32, the first run
                    // saves 32, and later instances tune up through 33, 34 and so on.
                    if (_optimizingTimesToFillBuffer)
                        _timesToFillBuffer++;

                    Preferences.Set(TIMES_TO_FILL_BUFFER_KEY, _timesToFillBuffer);
                    handlerThread.QuitSafely();
                    onComplete(bytes);
                },
                onError: () =>
                {
                    handlerThread.QuitSafely();
                    _extractor.SeekTo(0, MediaExtractorSeekTo.PreviousSync);

                    // While tuning, a failure steps back one, saves that as optimal and stops
                    // tuning, so failing at 35 stores 34. Otherwise the count is halved and any
                    // optimal value is forgotten, so 32 retries at 16, then 8, down to 1 and 0.
                    if (_optimizingTimesToFillBuffer)
                    {
                        _timesToFillBuffer--;

                        Preferences.Set(OPTIMAL_TIMES_TO_FILL_BUFFER_KEY, _timesToFillBuffer);
                        _optimizingTimesToFillBuffer = false;
                    }
                    else
                    {
                        _timesToFillBuffer = _timesToFillBuffer / 2;

                        Preferences.Remove(OPTIMAL_TIMES_TO_FILL_BUFFER_KEY);
                    }

                    if (_timesToFillBuffer <= 0)
                    {
                        // could not decode regardless of the brute force attempts. Abort!
                        onComplete(new byte[0]);
                    }
                    else
                    {
                        // Retries on a new codec and thread with the reduced count, passing the
                        // same onComplete on so the caller hears back once.
                        Decode(progress, onComplete);
                    }
                });

            codec.SetCallback(callback, handler);
            codec.Start();
        }

        // currently keeping the optimal times to fill the buffer as a device preference

        private void InitTimesToFillBuffer()
        {
            // A saved optimal count is used as is. Failing that, a saved last count is used and
            // tuning starts. With neither, 32 is used without tuning.
            _timesToFillBuffer = Preferences.Get(OPTIMAL_TIMES_TO_FILL_BUFFER_KEY, 0);

            if (_timesToFillBuffer == 0)
            {
                _timesToFillBuffer = Preferences.Get(TIMES_TO_FILL_BUFFER_KEY, 0);

                if (_timesToFillBuffer == 0)
                    _timesToFillBuffer = DEFAULT_TIMES_TO_FILL_BUFFER;
                else
                    _optimizingTimesToFillBuffer = true;
            }
        }

        /// <summary>
        /// Handles one decode attempt with a fixed samples-per-buffer count. After it finishes or
        /// errors, _decodingComplete or _errored make later codec callbacks return early.
        /// </summary>
        public class AudioDecoderCallback : MediaCodec.Callback
        {
            private MediaExtractor _extractor { get; }
            private long _duration { get; }
            private IProgress<double> _progress { get; }
            private Action<byte[]> _onComplete { get; set; }
            private Action _onError { get; set; }
            private int _timesToFillBuffer { get; set; }
            private List<byte[]> _chunks { get; } = new List<byte[]>();
            private bool _fillingBuffer { get; set; }
            private bool _decodingComplete { get; set; }
            private bool _errored { get; set; }

            public AudioDecoderCallback(MediaExtractor extractor, long duration, int timesToFillBuffer, 
                IProgress<double> progress, Action<byte[]> onComplete, Action onError)
            {
                _extractor = extractor;
                _duration = duration;
                _timesToFillBuffer = timesToFillBuffer;
                _progress = progress;
                _onComplete = onComplete;
                _onError = onError;
            }

            public override void OnInputBufferAvailable(MediaCodec codec, int index)
            {
                try
                {
                    // prevent recursion while codec is filling buffer, probably not needed
                    if (_fillingBuffer || _decodingComplete || _errored)
                        return;

                    var bufferIn = codec.GetInputBuffer(index);
                    if (bufferIn == null)
                        return;

                    _fillingBuffer = true;

                    // ensure is cleared before adding new data
                    bufferIn.Clear();

                    // The whole packed buffer is stamped with the time of its first sample.
                    var sampleTime = _extractor.SampleTime;
                    var position = 0;
                    var bufferFillCount = 0;

                    // Reads up to _timesToFillBuffer samples back to back into one buffer, each at
                    // the offset where the last ended. If they overflow the buffer, ReadSampleData
                    // throws, and that error is what makes Decode back the count off.
                    do
                    {
                        var chunkSize = _extractor.ReadSampleData(bufferIn, position);
                        bufferFillCount++;

                        // A negative size means the extractor has no more samples.
                        if (chunkSize < 0)
                        {
                            _decodingComplete = true;
                        }
                        else
                        {
                            position += chunkSize;
                            _extractor.Advance();
                        }
                    }
                    while (_decodingComplete == false && bufferFillCount < _timesToFillBuffer);

                    // process buffer
                    if (_decodingComplete)
                    {
                        // End of stream is signalled with an empty buffer.
                        codec.QueueInputBuffer(index, 0, 0, -1, MediaCodecBufferFlags.EndOfStream);
                    }
                    else
                    {
                        codec.QueueInputBuffer(index, 0, position, sampleTime, MediaCodecBufferFlags.None);
                        // Sample time and duration are both in microseconds, so this reports the
                        // fraction of the track queued so far.
                        _progress?.Report(sampleTime / (double)_duration);
                    }
                }
                catch (Exception e)
                {
                    HandleException(codec, e, "Filling decoder input buffers failed");
                }
                finally
                {
                    _fillingBuffer = false;
                }
            }

            public override void OnOutputBufferAvailable(MediaCodec codec, int index, MediaCodec.BufferInfo info)
            {
                try
                {
                    if (_errored)
                        return;

                    var bufferOut = codec.GetOutputBuffer(index);
                    if (bufferOut != null)
                    {
                        // info.Size bytes are copied out before the buffer is handed back to the
                        // codec.
                        var chunk = new byte[info.Size];
                        bufferOut.Get(chunk);
                        _chunks.Add(chunk);
                    }

                    codec.ReleaseOutputBuffer(index, false);

                    // The flags must equal EndOfStream exactly; the chunks are then joined in
                    // arrival order.
                    if (info.Flags == MediaCodecBufferFlags.EndOfStream)
                    {
                        // COMPLETE!
                        var bytes = new byte[_chunks.Sum(c => c.Length)];
                        var lengthCopied = 0;

                        foreach (var chunk in _chunks)
                        {
                            Array.Copy(chunk, 0, bytes, lengthCopied, chunk.Length);
                            lengthCopied += chunk.Length;
                        }

                        // Stopped here and released in FinishDecoding.
                        codec.Stop();
                        FinishDecoding(codec, bytes);
                    }
                }
                catch (Exception e)
                {
                    HandleException(codec, e, "Reading decoder output buffers failed");
                }
            }

            public override void OnError(MediaCodec codec, MediaCodec.CodecException e)
            {
                HandleException(codec, e, "Audio decoding failed");
            }

            public override void OnOutputFormatChanged(MediaCodec codec, MediaFormat format)
            {
                App.Logger().Trace($"Audio decoding output format changed: {format}");
            }

            /// <summary>
            /// Releases both codec and extractor, so the owning decoder cannot decode again after a
            /// success. The outer callbacks are cleared after being invoked.
            /// </summary>
            private void FinishDecoding(MediaCodec codec, byte[] bytes)
            {
                _decodingComplete = true;
                codec.Release();
                _extractor.Release();

                _onComplete(bytes);

                _onComplete = null;
                _onError = null;
            }

            /// <summary>
            /// Runs once per attempt and releases only the codec, leaving the extractor for the
            /// retry that onError starts.
            /// </summary>
            private void HandleException(MediaCodec codec, Exception ex, string message)
            {
                if (_errored)
                    return;

                _errored = true;

                App.Logger().Error(ex, message);

                codec.Release();

                _onError();

                _onComplete = null;
                _onError = null;
            }
        }
    }
}
