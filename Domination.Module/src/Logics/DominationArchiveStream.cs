/*
 * Plays one archive channel with two background tasks. The reader subscribes to the server
 * archive, and its NewMedia handler queues incoming images. The writer dequeues images and feeds a
 * decoder stream at a pace taken from the averaged gap between frame timestamps, divided by Speed.
 * Queue length gives back-pressure: above 25 images the subscription pauses, and below 10 the
 * writer resumes it. Speed, direction and position changes pause the subscription, clear the
 * queue, reapply playback settings and resume. StreamStart must come first, and Dispose stops both
 * tasks and closes the decoder.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using NetVideo;
using NetVideo.Archive;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Task = System.Threading.Tasks.Task;

namespace Domination.Module.Logics
{
    public class DominationArchiveStream : IDisposable
    {
        /// <summary>
        /// These are the pause and resume thresholds for the subscription; the lower one also sizes
        /// the timestamp averaging window.
        /// </summary>
        private static readonly int QUEUE_SIZE = 25;
        private static readonly int QUEUE_MIN_SIZE = 10;
        private readonly NetVideoServer _server;
        private readonly IDecoderAdapter _decoder;
        private readonly CAverage _periodTicks;
        private readonly object _subscriptLockObj = new object();
        private readonly object _lockAvcDecObj = new object();
        private readonly ConcurrentQueue<NetVideoImage> _queueVideoImages;
        /// <summary>
        /// StreamStart replaces this only when it has been cancelled, so one source serves both
        /// tasks of a stream run.
        /// </summary>
        private CancellationTokenSource _cancellation = new CancellationTokenSource();
        private int _channelId;
        private int _streamInx;
        private Task _streamTaskRead;
        private Task _streamTaskWrite;
        /// <summary>
        /// _isExternalPaused records a caller's Pause, while _isSubscriptionPaused tracks the
        /// subscription itself, which back-pressure also toggles.
        /// </summary>
        private bool _isExternalPaused;
        private bool _isSubscriptionPaused;
        private NetVideoArchiveSubscription _subscription;
        private PlaybackSettings _playbackSettings;
        /// <summary>
        /// Dispose signals this to wake the writer from its wait and end its loop.
        /// </summary>
        private AutoResetEvent _periodResetEvnt;
        private bool _streamDecoderRunning;
        /// <summary>
        /// byte.MaxValue marks that no decoder stream has been opened in this run; the first
        /// image's codec type replaces it.
        /// </summary>
        private byte _imageCodecType = byte.MaxValue;
        /// <summary>
        /// When this is false the writer still dequeues and updates Position but writes no frames.
        /// </summary>
        private bool _isActive = true;


        public DominationArchiveStream(NetVideoServer server, IDecoderAdapter decoder)
        {
            _server = server;
            _decoder = decoder;

            Position = DateTime.Now;
            _periodTicks = new CAverage(QUEUE_MIN_SIZE);
            _queueVideoImages = new ConcurrentQueue<NetVideoImage>();
        }

        public DateTime Position { get; private set; }

        public double Speed { get; private set; } = 1d;

        public bool Backward { get; private set; }

        /// <summary>
        /// Асинхронное выполнение задачи. Задача должна завершаться не более чем за 5 секунд.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="position"></param>
        public async Task SetSpeedAsync(double value, DateTime? position)
        {
            Speed = value;

            try
            {
                // Before the reader connects, only Speed is stored; the reader applies it when it
                // first calls UpdatePlayBackSettings.
                if (_playbackSettings != null && _subscription != null)
                {
                    _cancellation.Token.ThrowIfCancellationRequested();
                    if (!_isSubscriptionPaused)
                    {
                        SubscriptionPause();
                    }

                    // Clearing both before and after the apply drops frames taken under the old
                    // speed, including any that arrive while the apply is awaited, and it also
                    // resets the gap average.
                    ResetImagesQueue();
                    await UpdatePlayBackSettings(_cancellation.Token, position);
                    ResetImagesQueue();

                    if (!_isExternalPaused)
                    {
                        SubscriptionContinue();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                
            }
            catch (Exception)
            {
                
            }
        }

        public async Task SetBackwardAsync(bool value, DateTime? position)
        {
            Backward = value;
            try
            {
                if (_playbackSettings == null || _subscription == null)
                {
                    return;
                }

                if (!_isSubscriptionPaused)
                {
                    SubscriptionPause();
                }

                await UpdatePlayBackSettings(_cancellation.Token, position);
                // Frames queued before the apply were read in the old direction and are discarded
                // here.
                ResetImagesQueue();
                            
                if (!_isExternalPaused)
                {
                    SubscriptionContinue();
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception)
            {
            }
        }

        public async Task SetPositionAsync(DateTime position)
        {
            try
            {
                // Position is stored even before connection, so the reader seeks to it when it
                // first applies settings.
                Position = position;
                if (_playbackSettings != null && _subscription != null)
                {
                    if (!_isSubscriptionPaused)
                    {
                        SubscriptionPause();
                    }

                    // Only the position is changed on the existing settings, so speed and
                    // direction stay as last applied.
                    _playbackSettings.Position = position;

                    ResetImagesQueue();

                    await _subscription.ApplyPlaybackSettingsAsync(_playbackSettings, _cancellation.Token);

                    
                    ResetImagesQueue();

                    // A seek resumes playback and clears any caller pause, so the stream is left
                    // playing.
                    SubscriptionContinue();
                }

                _isExternalPaused = false;
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception)
            {
            }
        }

        public void StreamStart(int channelId, int streamInx)
        {
            // Stops any previous read and write tasks first, so a restart never runs two pairs;
            // the previous stream's decoder is closed under its own index.
            Dispose();

            _streamInx = streamInx;
            _channelId = channelId;

            // Dispose cancels the old source, and a cancelled token would end the new tasks at
            // once, so a fresh source is created.
            if (_cancellation.IsCancellationRequested)
            {
                _cancellation.Dispose();
                _cancellation = new CancellationTokenSource();
            }

            // The reset makes the first image of this run open a decoder stream under the new
            // stream index.
            _imageCodecType = byte.MaxValue;
            // A new event is created on each start because Dispose disposes the previous one.
            _periodResetEvnt = new AutoResetEvent(false);
            _streamTaskRead = Task.Run(() =>
            {
                return RunStreamArchiveRead(_cancellation.Token);
            } );
            _streamTaskWrite = Task.Run(() =>
            {
                RunStreamArchiveWrite(_cancellation.Token);
            });
        }

        public void Play()
        {
            _isExternalPaused = false;
            SubscriptionContinue();
        }

        public void Pause()
        {
            // While the external flag is set, the writer stops dequeuing, so queued frames wait
            // for Play.
            _isExternalPaused = true;
            SubscriptionPause();
        }

        /// <summary>
        /// Returns false when there is no subscription or the call throws. The flag changes only
        /// after a successful call, and the lock serialises this with SubscriptionPause.
        /// </summary>
        private bool SubscriptionContinue()
        {
            try
            {
                lock (_subscriptLockObj)
                {
                    if (_subscription != null)
                    {
                        _subscription.Continue();
                        _isSubscriptionPaused = false;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        private bool SubscriptionPause()
        {
            try
            {
                lock (_subscriptLockObj)
                {
                    if (_subscription != null)
                    {
                        _subscription.Pause();
                        _isSubscriptionPaused = true;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        private async Task RunStreamArchiveRead(CancellationToken cancellationToken)
        {
            // Clears frames left from any earlier run before subscribing.
            ResetImagesQueue();
            _subscription = _server.Archive.Subscribe();
            try
            {
                _subscription.NewMedia += Subscription_NewMedia;
                await _subscription.ConnectAsync(cancellationToken);
                await UpdatePlayBackSettings(cancellationToken, Position);
                _isExternalPaused = false;
                _isSubscriptionPaused = false;
                _isActive = true;
                // Task.Delay with -1 waits without end and throws OperationCanceledException when
                // the token fires, so the subscription stays open until Dispose cancels.
                await Task.Delay(-1, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (Exception)
            {
            }
            finally
            {
                // The field is nulled before Close, so the pause and continue helpers and the
                // setters see no subscription while it is torn down.
                _isActive = false;
                if (_subscription != null)
                {
                    var prevSubscription = _subscription;
                    _subscription = null;
                    prevSubscription.NewMedia -= Subscription_NewMedia;
                    prevSubscription.Close();
                }
            }
        }

        private void RunStreamArchiveWrite(CancellationToken cancellationToken)
        {
            try
            {
                // The first wait is 100 ms, used until a period can be computed from frames.
                var period = 100;
                do
                {
                    try
                    {
                        if (_queueVideoImages.Count > 0 && !_isExternalPaused)
                        {
                            if (_queueVideoImages.TryDequeue(out var image) && image != null)
                            {
                                Position = image.Timestamp;
                                // The timestamp feeds the gap average even when the frame is not
                                // written, so pacing keeps tracking the stream.
                                _periodTicks.NextValue(image.Timestamp.Ticks, !Backward);

                                if (!_isActive)
                                {
                                    // In a do-while, continue jumps to the while condition, so the
                                    // loop still waits one period before the next frame.
                                    continue;
                                }

                                lock (_lockAvcDecObj)
                                {
                                    // The decoder is opened once per run. If OpenDecoderStream
                                    // returns false, _imageCodecType is already set, so later
                                    // frames are skipped until the next StreamStart.
                                    if (_imageCodecType == byte.MaxValue)
                                    {
                                        _imageCodecType = (byte) image.ImageCodecType;
                                        _streamDecoderRunning = _decoder.OpenDecoderStream(_streamInx,
                                            (CodecType) _imageCodecType, image.IsInvertedColors);
                                    }

                                    if (!_streamDecoderRunning)
                                    {
                                        continue;
                                    }

                                    _decoder.Writeframe(_streamInx, image.Data.Array, image.Data.Offset,
                                        image.Data.Count, image.IsKeyFrame);
                                }
                            }
                        }

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // Back-pressure release: once the queue falls below 10 the subscription is
                        // resumed.
                        if (_queueVideoImages.Count < QUEUE_MIN_SIZE && _isSubscriptionPaused)
                        {
                            SubscriptionContinue();
                        }
                    }
                    catch (NetVideo.Messaging.ServerDisconnectedException)
                    {
                        
                    }

                    // WaitOne returns true only when Dispose sets the event, which ends the loop.
                    // On timeout it returns false and the loop runs again after period ms.
                    period = GetArchivePeriodMs();
                } while (!_periodResetEvnt.WaitOne(period));
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private int GetArchivePeriodMs()
        {
            // For example, an average gap of 40 ms at Speed 2 gives 20 ms between frames.
            var period = (int)_periodTicks.ValueToMs;
            if (period >= 0 && period <= 3000)
                return (int)(period / Speed);

            // For an average outside 0–3000 ms: at Speed 1 or more the average is reset to its 200
            // ms default, giving 100 ms at Speed 2. Below Speed 1, 3000 ms is used, giving 6000 ms
            // at Speed 0.5.
            if (Speed >= 1)
            {
                _periodTicks.Reset();
                period = (int)_periodTicks.ValueToMs;
            }
            else
            {
                period = 3000;
            }

            return (int)(period / Speed);
        }

        /// <summary>
        /// Also resets the gap average, so pacing after a seek or speed change starts from the 200
        /// ms default rather than from old gaps.
        /// </summary>
        private void ResetImagesQueue()
        {
            _queueVideoImages.Clear();
            _periodTicks.Reset();
        }

        private async Task UpdatePlayBackSettings(CancellationToken token, DateTime? position)
        {
            if (_subscription == null)
            {
                return;
            }

            // Settings are created once per run and reused; Dispose nulls them so the next run
            // creates fresh ones.
            _playbackSettings = _playbackSettings ?? _subscription.CreatePlaybackSettings();

            _playbackSettings.Channels[_channelId].IsPlayRecord = true;
            if (position != null)
            {
                _playbackSettings.Position = position.Value;
            }
            
            _playbackSettings.Direction = Backward ? ArchivePlayDirection.FrameBack : ArchivePlayDirection.FrameForward;
            // Below Speed 4 every frame of this channel is requested; from 4 up the stream carries
            // only key frames, for all channels.
            _playbackSettings.Speed = Speed < 4
                ? PlaybackSettings.StreamSpeed.AllFramesForChannel(_channelId)
                : PlaybackSettings.StreamSpeed.AllChannelsOnlyKeyFrames;

            await _subscription.ApplyPlaybackSettingsAsync(_playbackSettings, token);
        }

        private void Subscription_NewMedia(object sender, MediaPacket msg)
        {
            try
            {
                if (!(msg is NetVideoImage image))
                {
                    return;
                }

                _queueVideoImages.Enqueue(image);

                // The subscription pauses once 26 images are queued and resumes only below 10,
                // which leaves a gap between the two thresholds.
                if (_queueVideoImages.Count > QUEUE_SIZE)
                {
                    SubscriptionPause();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Speed returns to 1 and the tasks are stopped in order. The reader is cancelled so its
        /// Task.Delay ends and its finally closes the subscription; then the event is set so the
        /// writer leaves its wait. Both waits block the caller until the tasks finish.
        /// </summary>
        public void Dispose()
        {
            Speed = 1d;
            Task taskRead;
            if (_streamTaskRead != null)
            {
                taskRead = _streamTaskRead;
                _streamTaskRead = null;
                // Closing under the decoder lock first means the writer, which checks
                // _streamDecoderRunning under the same lock, writes no further frames to the
                // closed stream.
                CloseDecoderStream();
                _cancellation.Cancel();
                _isExternalPaused = false;
                _isSubscriptionPaused = false;
                _playbackSettings = null;
                taskRead.Wait();
                taskRead.Dispose();
            }

            if (_streamTaskWrite != null)
            {
                taskRead = _streamTaskWrite;
                _streamTaskWrite = null;
                if (_periodResetEvnt != null)
                {
                    _periodResetEvnt.Set();
                    taskRead.Wait();
                    taskRead.Dispose();
                    _periodResetEvnt.Dispose();
                    _periodResetEvnt = null;
                }
            }

            // Uses the Clear extension, which can throw TimeoutException.
            _queueVideoImages?.Clear();
        }

        /// <summary>
        /// Returns at once when no decoder stream is open. Afterwards the writer keeps dequeuing
        /// but skips every frame, because _isActive is false and the decoder is not reopened in the
        /// same run.
        /// </summary>
        public void CloseDecoderStream()
        {
            lock (_lockAvcDecObj)
            {
                if (!_streamDecoderRunning)
                    return;
                _streamDecoderRunning = false;
                _isActive = false;
                _decoder.CloseDecoderStream(_streamInx);
            }
        }
    }
}
