/*
 * Describes one camera channel: its address, camera index, video type, driver, display name and
 * alarm flag, with address, index and video type kept in base-class fields. The constructors fill
 * these fields, and the one taking a recognize object switches the channel to a VnNumber
 * connection with full video. Clone goes through the copy constructor. The IChannelInfo members
 * either read and write those base fields or pass a stream index straight to the static RtpClient
 * calls.
 */
using System;
using GalvoRia.Realtime.RealtimeClient;
using GalvoRia.Rtp;
using GalvoRia.Realtime.RealtimeClient.Enums;
using GalvoRia.Realtime.RealtimeClient.Structs;
using Universal.BaseTypes.Common;
using Universal.Common.ChannelScreens;
using Universal.Common.Base;
using Universal.BaseTypes.Enums;

namespace Universal.Common.ChannelScreens
{
    public class ChannelInfo : BaseChannelInfo, IChannelInfo, ICloneable
    {
        public bool Alarmed { get; set; }
        public void LiveSetAccess(bool freeLiveAccess, int rtStream)
        {
            base.LiveSetAccess(freeLiveAccess, rtStream);
        }

        /// <summary>
        /// == true соединение через VnNumber, == false соединение по ip
        /// </summary>
        public bool? IsVnNumber { get; set; }
        public object RecognizeChannel { get; set; }

        public string VnnServiceIp { get; private set; }

        public DriverType Driver { get; set; }

        public string CamName { get; set; }

        /// <summary>
        /// Leaves IsVnNumber, RecognizeChannel and VnnServiceIp unset, so IsVnNumber stays null,
        /// neither a VnNumber nor an IP connection.
        /// </summary>
        public ChannelInfo(string IP, int cameraIndex, ReceiveVideoType receiveVideoType, bool Alarmed, DriverType driverType, string CamName = null)
        {
            base.IP = IP;
            base.cameraIndex = cameraIndex;
            base.receiveVideoType = receiveVideoType;
            this.Alarmed = Alarmed;
            this.Driver = driverType;
            this.CamName = CamName;
        }
        /// <summary>
        /// A recognize channel marks the connection as VnNumber and forces full video, overriding
        /// the type passed in.
        /// </summary>
        public ChannelInfo(string ip, int cameraIndex, ReceiveVideoType receiveVideoType, bool alarmed, object recognizeChannel, string serviceIp, DriverType driverType, string CamName)
            : this(ip, cameraIndex, receiveVideoType, alarmed, driverType, CamName)
        {
            if (recognizeChannel != null)
            {
                IsVnNumber = true;
                RecognizeChannel = recognizeChannel;
                base.receiveVideoType = ReceiveVideoType.Full;
            }
            // The service address is stored whether or not a recognize object was given, so it may
            // be null.
            VnnServiceIp = serviceIp;
        }

        /// <summary>
        /// Копирующий конструктор
        /// </summary>
        /// <param name="source">Источник информации</param>
        public ChannelInfo(ChannelInfo source)
        {
            // Each field is copied one by one rather than through the other constructors, so the
            // recognize override of the video type is not applied again and the source's type is
            // kept as it is.
            base.IP = source.IP;
            base.cameraIndex = source.cameraIndex;
            base.receiveVideoType = source.receiveVideoType;
            this.Alarmed = source.Alarmed;
            this.IsVnNumber = source.IsVnNumber;
            this.Driver = source.Driver;
            this.CamName = source.CamName;
            // Only the reference is copied, so a copy and its source share one recognize object.
            this.RecognizeChannel = source.RecognizeChannel;
            this.VnnServiceIp = source.VnnServiceIp;
        }

        public string CameraName
        {
            get
            {
                // Only Interpix reads the name from the device properties on each call; other
                // drivers return the stored name.
                if (this.Driver != DriverType.Interpix)
                    return CamName;
                return new GalvoRia.Realtime.RealtimeClient.ChannelPropertySet(base.intIP, base.cameraIndex).CameraName;
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            // The result is a new ChannelInfo, but it shares RecognizeChannel with this one, as
            // the copy constructor shows.
            return new ChannelInfo(this);
        }

        #endregion

        #region IChannelInfo Members

        public int IntIp
        {
            get { return base.intIP; }
        }

        public int CameraIndex
        {
            get
            {
                return base.cameraIndex;
            }
            set
            {
                base.cameraIndex = value;
            }
        }
        /// <summary>
        /// BaseChannelScreen.SetReceiveVideoType writes this property and then restarts the stream,
        /// so setting it directly changes the type without a restart.
        /// </summary>
        public ReceiveVideoType VideoType
        {
            get
            {
                return base.receiveVideoType;
            }
            set
            {
                base.receiveVideoType = value;
            }
        }
        public string ChannelIP
        {
            get
            {
                return base.IP;
            }
            set
            {
                base.IP = value;
            }
        }
        /// <summary>
        /// Returns the base class's LiveStreamStart result, with outStreamInx naming the stream
        /// slot to use.
        /// </summary>
        public bool RtpStreamStart(string streamUrl, int outStreamInx)
        {
            return base.LiveStreamStart(streamUrl, outStreamInx);
        }
        public void RtpStreamClose(int streamInx)
        {
            RtpClient.stream_close(streamInx);
        }
        public void RtpStreamPause(int streamInx)
        {
            RtpClient.stream_pause(streamInx);
        }
        /// <summary>
        /// The bool that stream_play returns is dropped here, whereas BaseChannelScreen.Play checks
        /// it and starts the stream again when it is false.
        /// </summary>
        public void RtpStreamPlay(int streamInx)
        {
            RtpClient.stream_play(streamInx);
        }
        public void RtpStreamReplay(int streamInx, string clock, double scale)
        {
            RtpClient.stream_replay(streamInx, clock, scale);
        }
        #endregion
    }
}
