/*
 * Keeps a map from integer slots to channel screens, reusing a screen whose camera index and
 * channel IP match the incoming channel info and otherwise creating one through that channel's
 * driver. A reused screen gets its alarm flag, video type and driver refreshed from the incoming
 * info. GetChannelScreen creates screens, while CheckChannelScreen only looks them up. Dispose
 * removes each screen from the map and stops it.
 */
using System;
using Universal.Common;
using Universal.Common.Base;
using Universal.Common.ChannelScreens;

namespace UniversalClient.Implements
{
  /// <summary>
  /// Канал связи c окнами видеоотображения
  /// </summary>
  public class ClientChannelService : IChannelService, IDisposable
  {
    public ClientChannelService(IDriversProvider provider)
    {
      Provider = provider;
    }

    public IDriversProvider Provider { get; }

    public EntityMap<int, BaseChannelScreen> ChannelsScreens { get; }
      = new EntityMap<int, BaseChannelScreen>();
      

    /// <summary>
    /// Получим окно для канала по ИП и индексу. Если окна нет, то создадим его
    /// </summary>
    public BaseChannelScreen GetChannelScreen(IChannelInfo ci)
    {
      BaseChannelScreen chs = null;

      foreach (var chsv in ChannelsScreens.GetValues())
      {
        // A screen matches on camera index and channel IP together, and the first match found ends
        // the search.
        if (ci.CameraIndex != chsv.CI.CameraIndex || ci.ChannelIP != chsv.CI.ChannelIP) continue;

        chs = chsv;
        chs.CI.Alarmed = ci.Alarmed;
        chs.CI.VideoType = ci.VideoType;
        chs.CI.Driver = ci.Driver;
        break;
      }

      if (chs != null) return chs;
      
      // Takes the lowest free key. For example, with keys 0, 1 and 3 in use, the new screen goes
      // to slot 2. That slot number is also passed to CreateChannelScreen.
      for (int i = 0; i < int.MaxValue; i++)
      {
        if (ChannelsScreens.ContainsKey(i)) continue;
        chs = Provider.GetDriverEntity(ci.Driver).CreateChannelScreen(ci, i);
        ChannelsScreens.AddEntity(i, chs);
        break;
      }

      return chs;
    }

    /// <summary>
    /// Uses the same matching and refresh as GetChannelScreen but never creates a screen. When
    /// nothing matches, it returns false with chs set to null.
    /// </summary>
    public bool CheckChannelScreen(IChannelInfo ci, out BaseChannelScreen chs)
    {
      chs = null;
      foreach (var chsv in ChannelsScreens.GetValues())
      {
        if (ci.CameraIndex != chsv.CI.CameraIndex || ci.ChannelIP != chsv.CI.ChannelIP) continue;
        chs = chsv;
        chs.CI.Alarmed = ci.Alarmed;
        chs.CI.VideoType = ci.VideoType;
        chs.CI.Driver = ci.Driver;
        break;
      }
      return chs != null;
    }

    public void Dispose()
    {
      foreach (var chs in ChannelsScreens.GetValues())
      {
        ChannelsScreens.Remove(chs.ChannelIndex);
        // Each screen is stopped with true after it has been removed under its ChannelIndex.
        chs?.Stop(true);
      }
    }
  }
}
