/*
 * Supplies channel screens for channel infos and keeps them in an int-keyed EntityMap; disposable.
 */
using System;
using Universal.Common.Base;
using Universal.Common.ChannelScreens;

namespace Universal.Common
{
    public interface IChannelService : IDisposable
    {
        BaseChannelScreen GetChannelScreen(IChannelInfo ci);

        /// <summary>
        /// Try pattern: returns whether a screen exists and hands it out through chs.
        /// </summary>
        bool CheckChannelScreen(IChannelInfo ci, out BaseChannelScreen chs);

        EntityMap<int, BaseChannelScreen> ChannelsScreens { get; }
    }
}
