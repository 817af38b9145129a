/*
 * Feeds one server channel's live video into a decoder stream and mirrors the channel's signal
 * state onto the camera's live window. StreamStart stops any previous run and starts StreamRoutine
 * on a dedicated thread with a cancellation token. The routine subscribes to the channel, hooks
 * property and media events, connects, then waits until cancelled, retrying five seconds after a
 * failed pass. Subscription_NewMedia opens the decoder on the first image and writes each frame
 * under _lockAvcDecObj, which CloseDecoderStream shares. Stop and Dispose cancel the run and close
 * the decoder, and _lockRunObj keeps starts and disposal from overlapping.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NetVideo;
using Universal.BaseTypes.Enums;
using Universal.Common;
using NotifyObject = NetVideo.NotifyObject;
using TimeSpan = System.TimeSpan;

namespace Domination.Module.Logics {
    public class DominationLiveStream : IDisposable
    {
        /// <summary>
        /// Used both to fetch the camera by index and to match ChannelID in the server's channel
        /// list.
        /// </summary>
        private readonly int _channelId;
        private DominationServer _server;
        private DominationCamera _camera;
        private bool _subStream;
        /// <summary>
        /// Decoder stream slot passed to every DecoderAdapter call; set by StreamStart before the
        /// thread starts.
        /// </summary>
        private int _streamInx;
        /// <summary>
        /// True only between opening the decoder on the first image and CloseDecoderStream; read
        /// and written under _lockAvcDecObj.
        /// </summary>
        private bool _streamDecoderRunning;
        private Thread _streamThread;
        /// <summary>
        /// 0xff means no image has been seen in this run, so the next image opens the decoder with
        /// its own codec type.
        /// </summary>
        private byte _imageCodecType = 0xff;
        /// <summary>
        /// Checked by Subscription_NewMedia; cleared in the routine's finally and by
        /// CloseDecoderStream so that late frames are dropped.
        /// </summary>
        private bool _isActive = true;
        private readonly object _lockRunObj = new object();
        private readonly object _lockAvcDecObj = new object();
        /// <summary>
        /// Stop disposes this source and sets it to null, so StreamStart creates a new one and the
        /// event handlers return early while it is null.
        /// </summary>
        private CancellationTokenSource _cancellation = new CancellationTokenSource();

        public DominationLiveStream(DominationServer server, int channelId)
        {
            _server = server;
            _channelId = channelId;
            // The as cast gives null for any other camera type, which is why every later use of
            // _camera is null-checked.
            _camera = _server.GetCameraByIndex(channelId) as DominationCamera;
        }

        public void StreamStart(bool subStream, int streamInx)
        {
            lock (_lockRunObj)
            {
                // Stopping first disposes any running source and leaves _cancellation null, which
                // is why a new source is created below.
                Stop();
                if (_cancellation == null)
                {
                    _cancellation = new CancellationTokenSource();
                }
                _streamInx = streamInx;
                _subStream = subStream;
                _streamThread = new Thread(StreamRoutine) { Name = $"DominationLiveTread {_channelId}"} ;
                _streamThread.SetApartmentState(ApartmentState.MTA);
                // The token goes in as the thread argument, so the routine keeps its own copy
                // after Stop nulls the field.
                _streamThread.Start(_cancellation.Token);
            }
        }

        private async void StreamRoutine(object data)
        {
            try
            {
                var cancellation = (CancellationToken)data;
                var channel =
                    _server.Server.Channels.FirstOrDefault(x => x.ChannelID == _channelId);

                // An unknown or disabled channel ends the routine without subscribing.
                if (channel == null || !channel.IsEnabled)
                    return;
                var subscription = channel.Subscribe();
                // Resets the codec sentinel so the first image of this run reopens the decoder.
                _imageCodecType = 0xff;
                while (!cancellation.IsCancellationRequested)
                {
                    try
                    {
                        // Handlers are attached at the start of each pass and removed in finally,
                        // so a retry never leaves two copies attached.
                        channel.PropertyChanged += ChannelOnPropertyChanged;
                        subscription.PropertyChanged += SubscriptionOnPropertyChanged;
                        // Sets the window state from the channel before any change event arrives.
                        SetWindowSignalLost( channel.IsSignalLost);
                        subscription.UseSubstream = _subStream;
                        subscription.LowLatencyMode = false;
                        subscription.NewMedia += Subscription_NewMedia;
                        await subscription.ConnectAsync(cancellation).ConfigureAwait(false);
                        _isActive = true;
                        // A delay of -1 waits until the token is cancelled and then throws
                        // OperationCanceledException, which ends the loop.
                        await Task.Delay(-1, cancellation);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            // Any other failure pauses five seconds before the next pass;
                            // cancellation during the pause ends the loop.
                            await Task.Delay(5000, cancellation);
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                    }
                    finally
                    {
                        // Runs on every path, including break; clearing the flag first drops
                        // frames that race the unsubscribe.
                        _isActive = false;
                        if (subscription != null)
                        {
                            var sub = subscription;
                            sub.NewMedia -= Subscription_NewMedia;
                            subscription.PropertyChanged -= SubscriptionOnPropertyChanged;
                            sub.Close();
                        }
                        channel.PropertyChanged -= ChannelOnPropertyChanged;
                    }
                }
            }
            catch (Exception e)
            {
                _camera?.Logger?.WriteEntry(string.Concat(e.Message, e.StackTrace, e.InnerException));
            }
        }

        private void SubscriptionOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            try
            {
                // Events that arrive after Stop has nulled the source are ignored.
                if (_cancellation == null)
                {
                    return;
                }
                var cancellation = _cancellation.Token;
                var subscription = (RealtimeVideoSubscription)sender;
                switch (args.PropertyName)
                {
                    // Whenever low latency mode is switched on, it is switched back off one second
                    // later unless the run is cancelled first.
                    case nameof(RealtimeVideoSubscription.LowLatencyMode):
                        if (!subscription.LowLatencyMode)
                            break;
                        Task.Delay(1000, cancellation).ContinueWith(_ =>
                        {
                            try
                            {
                                subscription.LowLatencyMode = false;
                            }
                            // ReSharper disable once EmptyGeneralCatchClause
                            catch (Exception)
                            {
                                // not crucial if fails
                            }
                        }, cancellation);
                        break;
                    // Signal is shown as lost when disconnected, or when the camera's channel is
                    // disabled or has lost its signal.
                    case nameof(RealtimeVideoSubscription.IsConnected):
                        if (_camera == null)
                        {
                            return;
                        }
                        var c = subscription.IsConnected;
                        var channel = _camera.Channel;
                        SetWindowSignalLost(!c || !channel.IsEnabled || channel.IsSignalLost);
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                // do not worry about it
            }
            catch (Exception e)
            {
                _camera?.Logger?.WriteEntry(string.Concat(e.Message, e.StackTrace, e.InnerException));
            }
        }

        private void ChannelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            try
            {
                switch (args.PropertyName)
                {
                    case nameof(NetVideoChannel.IsSignalLost):
                    case nameof(NetVideoChannel.IsEnabled):
                        var isEnabled = ((NetVideoChannel)sender).IsEnabled;
                        var isSignalLost = ((NetVideoChannel)sender).IsSignalLost;
                        // Example: enabled true and signal lost false give !true | false, so false
                        // is passed.
                        SetWindowSignalLost(!isEnabled | isSignalLost);
                        break;
                }
            }
            catch (Exception e)
            {
                _camera?.Logger?.WriteEntry(string.Concat(e.Message, e.StackTrace, e.InnerException));
            }
        }

        private void SetWindowSignalLost(bool isSignalLost)
        {
            _camera?.LiveWindow?.SetSignalLostMessage(isSignalLost);
        }

        private void Subscription_NewMedia(object sender, MediaPacket msg)
        {
            if (!_isActive)
            {
                return;
            }
            // Only NetVideoImage packets reach the decoder; other media packets are ignored.
            if (!(msg is NetVideoImage image))
                return;
            lock (_lockAvcDecObj)
            {
                // The first image fixes the codec type for the whole run; later images are written
                // to the same stream whatever their codec.
                if (_imageCodecType == 0xff)
                {
                    _imageCodecType = (byte) image.ImageCodecType;
                    _server.Context.DecoderAdapter.OpenDecoderStream(_streamInx, 
                        (CodecType)_imageCodecType, image.IsInvertedColors);
                    _streamDecoderRunning = true;
                }
                // After CloseDecoderStream the sentinel is no longer 0xff, so frames are skipped
                // until StreamRoutine resets it on its next run.
                if (!_streamDecoderRunning)
                {
                    return;
                }

                _server.Context.DecoderAdapter.Writeframe(_streamInx,
                    image.Data.Array, image.Data.Offset, image.Data.Count, image.IsKeyFrame);
            }
        }

        /// <summary>
        /// Must be called under _lockRunObj, as StreamStart and Dispose do.
        /// </summary>
        private void Stop()
        {
            if (_streamThread == null)
                return;
            var t = _streamThread;
            // Cleared before joining so that a repeated Stop returns at the check above.
            _streamThread = null;
            // Closing the decoder first also clears _isActive, so frames arriving during shutdown
            // are dropped.
            CloseDecoderStream();
            _cancellation.Cancel();
            t.Join();
            var cnl = _cancellation;
            _cancellation = null;
            cnl?.Dispose();
        }

        /// <summary>
        /// Can be called on its own; a repeated call does nothing because _streamDecoderRunning is
        /// already false, and frames stay dropped until the routine connects again and sets
        /// _isActive.
        /// </summary>
        public void CloseDecoderStream()
        {
            lock (_lockAvcDecObj)
            {
                _isActive = false;
                if (!_streamDecoderRunning)
                {
                    return;
                }
                _streamDecoderRunning = false;
                _server.Context.DecoderAdapter.CloseDecoderStream(_streamInx);
            }
        }

        public void Dispose()
        {
            // Takes the same lock as StreamStart so that disposal cannot interleave with a
            // restart; references are released only after Stop returns.
            lock (_lockRunObj)
            {
                Stop();
                _server = null;
                _camera = null;
            }
        }
    }
}
