/*
 * Supplies the driver-entity behaviour shared by the concrete drivers. Init stores the client
 * context, and the stored context is then used to build registrators and channel screens; archive
 * agents are built from the entity itself. The entity reports fixed capability flags, and Dispose
 * empties the Registrators map and disposes each entry. Init must run before CreateChannelScreen,
 * which reads the context's DecoderAdapter and would throw on a null context.
 */
using System.Collections.Generic;
using Domination.Module.Logics;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Base;
using Universal.Common.ChannelScreens;

namespace Domination.Module
{
    public abstract class BaseDriverEntity : IDriverEntityServerType
    {
        /// <summary>
        /// Set only by Init and null until then.
        /// </summary>
        private IClientContext _context;

        /// <summary>
        /// A single static list shared by every instance and returned as-is by
        /// GetArchiveViewSupported.
        /// </summary>
        private static readonly List<ArchiveSupported> _list = new List<ArchiveSupported>
        {
            ArchiveSupported.PlayFrw,
            ArchiveSupported.PlayBack,
            ArchiveSupported.Play
        };

        protected BaseDriverEntity()
        {
        }
               
        public abstract string GetTransportName(bool isDriverHost);
        public IDriverArchiveAgent CreateAgent()
        {
            return new DominationArchiveAgent(this);
        }

        public bool ArchivePauseSupported()
        {
            return true;
        }

        public bool IsSupportRegistrator => true;

        public virtual TransportType Transport { get; } = TransportType.Sdk;

        public bool SupportDriverHost => true;

        public IRegistrator CreateRegistrator(DvrConnectInfo info)
        {
            // In the default unchecked context the cast keeps only the low 16 bits of Port, so
            // 65536 becomes 0.
            return new DominationServer(_context, info.Ip, (ushort)info.Port, info.Login, info.Password, info.DriverType);
        }

        public BaseChannelScreen CreateChannelScreen(IChannelInfo ci, int channelIndex)
        {
            return new DominationChannelScreen(ci, channelIndex, this, _context.DecoderAdapter);
        }

        public void Init(IClientContext context)
        {
            _context = context;
        }

        public IEnumerable<ArchiveSupported> GetArchiveViewSupported()
        {
            return _list;
        }

        public bool NeedRtpProfile => false;

        public abstract DriverType Driver { get; }

        public virtual void Dispose()
        {
            // Entries are keyed by their IPAddress; each is removed under that key before it is
            // disposed.
            foreach (var registrator in Registrators.GetValues())
            {
                Registrators.Remove(registrator.IPAddress);
                registrator.Dispose();
            }
        }

        public EntityMap<string, IRegistrator> Registrators { get; } = new EntityMap<string, IRegistrator>();        
    }
}
