/*
 * Describes a video driver: its transport, archive support, driver-host support, and how it
 * creates channel screens and archive agents after Init with a client context. One extension keeps
 * cameras in a string-keyed map and creates them from device info. Another keeps registrators and
 * creates them from connection info. A separate interface fetches server info for a connection.
 */
using System;
using System.Collections.Generic;
using Universal.Common.Base;
using Universal.Common.ChannelScreens;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;

namespace Universal.Common
{
    public interface IDriverEntity : IDisposable
    {
        IDriverArchiveAgent CreateAgent();

        bool ArchivePauseSupported();
        
        TransportType Transport { get;}

        bool SupportDriverHost{ get; }

        string GetTransportName(bool isDriverHost);
        
        BaseChannelScreen CreateChannelScreen(IChannelInfo ci, int channelIndex);

        DriverType Driver { get; }

        void Init(IClientContext context);

        IEnumerable<ArchiveSupported> GetArchiveViewSupported();

        bool NeedRtpProfile { get; }
    }

    public interface IDriverEntityCamType : IDriverEntity
    {
        /// <summary>
        /// String-keyed, so lookups rely on the EntityMap lock for concurrent access.
        /// </summary>
        EntityMap<string, ICamera> Camers { get; }
        
        ICamera CreateCamera(DeviceInfo info);

        void OnServerConnect(Dictionary<string, object> connectParams);
    }

    public interface IDriverEntityServerType : IDriverEntity
    {
        EntityMap<string, IRegistrator> Registrators { get; }

        IRegistrator CreateRegistrator(DvrConnectInfo info);
    }

    public interface IDriverEntityServerEx
    {
        ServerInfo GetServerInfo(DvrConnectInfo connectInfo);
    }
}
