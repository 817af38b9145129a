using System;
using System.Collections.Generic;
using System.Linq;
using Intellect.Module.Logics;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Base;
using Universal.Common.ChannelScreens;

namespace Intellect.Module
{
    /// <summary>
    /// Driver entry point for the Intellect server: creates cameras, archive agents and channel
    /// screens, and restarts live views when a server reconnects.
    /// </summary>
    public class IntellectDriverEntity : IDriverEntityCamType
    {
        public EntityMap<string, ICamera> Camers { get; } = new EntityMap<string, ICamera>();
        public static readonly string MsmqClientName = ".\\private$\\bastion_intellect_input";

        public void Dispose()
        {
            // Cameras are removed from the map while it is being enumerated, so this relies on
            // GetValues returning a separate collection. The key is the one the client stored the
            // camera under (DriversProvider.GetCamKey: ip_index).
            foreach (ICamera cam in Camers.GetValues())
            {
                Camers.Remove(cam.RegistratorIP + "_" + cam.CameraIndex);
                cam.Dispose();
            }
        }

        public void OnServerConnect(Dictionary<string, object> connectParams)
        {
            // Throws if connectParams has no "RegistratorIP" key or the value is not a string.
            var ip = (string)connectParams["RegistratorIP"];
            var camList = Camers.GetValues().Where(c => c.RegistratorIP.CompareTo(ip) == 0).ToList();
            // ToList never returns null, so only an empty list ends the call here.
            if (camList?.Count <= 0) return;
            foreach (var cam in camList)
            {
                // Only cameras shown on the polyscreen are restarted, and only a screen that
                // already has a live URL, so unopened channels are left alone.
                if (_context.Polyscreen.ContainsCam(cam.CameraIndex, ip))
                    _context.ChannelService.ChannelsScreens.GetValues().FirstOrDefault(chs => chs.CI.CameraIndex == cam.CameraIndex && chs.LiveStreamInfo?.Url != null)?.Start();
            }
        }

        private IClientContext _context;

        public ICamera CreateCamera(DeviceInfo info)
        {
            return new Camera(info, _context);
        }

        public IDriverArchiveAgent CreateAgent()
        {
            return new IntellectArchiveAgent();
        }

        public bool ArchivePauseSupported()
        {
            return false;
        }

        public void Init(IClientContext context)
        {
            _context = context;
        }

        public TransportType Transport => TransportType.RTP;

        /// <summary>
        /// Shared by every instance; GetArchiveViewSupported hands out this same list. The archive
        /// plays forward from the time the user or the driver picks (the driver restarts the RTP
        /// stream there); its spans are not on a GalvoRia server, whose timeline is hidden.
        /// </summary>
        private static readonly List<ArchiveSupported> ArchiveSupportsList = new List<ArchiveSupported>
            {ArchiveSupported.PlayFrw, ArchiveSupported.TimeLineHidden};

        /// <summary>
        /// The Intellect driver writes to the client's pipe, or in its host mode to the host's.
        /// </summary>
        public bool SupportDriverHost => true;

        public string GetTransportName(bool isDriverHost)
        {
            // The MSMQ queue name is used only outside the driver host; inside it there is no
            // transport name.
            return !isDriverHost ? MsmqClientName : null;
        }

        public BaseChannelScreen CreateChannelScreen(IChannelInfo ci, int channelIndex)
        {
            return new IntellectChannelScreen(ci, channelIndex, _context.DecoderAdapter);
        }

        public DriverType Driver => DriverType.BASTION;

        public IEnumerable<ArchiveSupported> GetArchiveViewSupported()
        {
            return ArchiveSupportsList;
        }

        public bool NeedRtpProfile => true;
    }
}
