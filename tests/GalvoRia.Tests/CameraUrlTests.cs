using System.Collections.Generic;
using GalvoRia.IP.IPCamers;
using GalvoRia.IP.IPCamers.Enums;
using GalvoRia.Realtime.BaseTypes.Enums;
using Xunit;

namespace GalvoRia.Tests
{
    public class CameraUrlTests
    {
        [Fact]
        public void TemplatesTakeAddressLoginPasswordAndChannel()
        {
            Assert.Equal("rtsp://admin:secret@cam.local/axis-media/media.amp?videocodec=h264&camera=2",
                string.Format(UrlFormat.MainUrlFormats[IPCameraType.AxisH264Coder], "cam.local", "admin", "secret", 2));
            Assert.Equal("rtsp://cam.local/user=admin&password=secret&channel=3&stream=1.sdp?",
                string.Format(UrlFormat.SubUrlFormats[IPCameraType.PartizanDVR], "cam.local", "admin", "secret", 3));
            Assert.False(UrlFormat.MainUrlFormats.ContainsKey(IPCameraType.RTSP_URL));
        }

        [Fact]
        public void ConnectionListTravelsAsStringAndIsRenumbered()
        {
            var list = new List<ConnectionParameters>
            {
                new ConnectionParameters(5, "cam1.local", "admin", "p@ss", IPCameraType.LTV_T, 80, 554, 0, true, false),
                new ConnectionParameters(9, "cam2.local", "", "", IPCameraType.Beward, 8080, 555, 34567, false, true)
            };

            string text = ConnectionParameters.ListToString(list);
            var back = ConnectionParameters.ListFromString(text + "garbage↕");

            Assert.StartsWith("0←LTV_T←cam1.local←admin←p", text);
            Assert.Equal(2, back.Count);
            Assert.Equal(list[1], back[1]);
            Assert.Equal(1, back[1].ChannelNum);
            Assert.Equal(34567, back[1].DevicePort);
        }

        [Fact]
        public void UrlChannelsNeedMatchingAddressesAndHideCredentials()
        {
            string error;
            var cp = ConnectionParameters.ConnectionParametersByUrls(0, "rtsp://u:p@Cam.local:554/main", "rtsp://cam.local/sub", true, false, out error);

            Assert.Null(error);
            Assert.Equal(IPCameraType.RTSP_URL, cp.IpCameraType);
            Assert.Equal(ChannelType.NetworkCamera, cp.CurrentChannelType);
            Assert.Equal("rtsp://***@cam.local:554/main↔rtsp://cam.local/sub", ConnectionParameters.IPAddress(cp));

            Assert.Null(ConnectionParameters.ConnectionParametersByUrls(0, "rtsp://a.local/x", "rtsp://b.local/y", true, false, out error));
            Assert.Equal("IP-адреса основного потока и субпотока не совпадают", error);
            Assert.False(ConnectionParameters.CheckUrls("ftp://a.local/x", null, false, out error));
            Assert.False(ConnectionParameters.CheckUrls("rtsp://a.local/x", " ", true, out error));
            Assert.True(ConnectionParameters.CheckUrls("rtsp://a.local/x", null, false, out error));
        }

        [Fact]
        public void PluginNamesMapBothWays()
        {
            Assert.Equal("RVi(Dahua)", ConnectionParameters.PluginNameByPluginType("RVi_Dahua_"));
            Assert.Equal(IPCameraType.LTV_M, ConnectionParameters.PluginTypeByPluginName_("LTV M-серия"));
            Assert.Equal(IPCameraType.Pelco, ConnectionParameters.PluginTypeByPluginName_("Pelco"));
        }
    }
}
