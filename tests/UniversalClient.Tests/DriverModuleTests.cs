/*
 * Builds the client's Autofac container with Builder and checks, through IDriversProvider, the
 * driver modules it registers. The tests cover the transport each driver is served on, which
 * driver types share an entity or implement IDriverEntityServerType, and how an Intellect camera
 * is stored and dropped. Each test disposes the container it built.
 */
using Autofac;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using UniversalClient.Common;
using Xunit;
using SenderHelper = IntellectMessages.CommandsHelper;

namespace UniversalClient.Tests
{
    /// <summary>
    /// The driver modules in the container Builder makes, as the client's DriversProvider and
    /// Messager find them.
    /// </summary>
    public class DriverModuleTests
    {
        /// <summary>
        /// The sender's Intellect number, cast to the client's DriverType, so lookups use the value
        /// the driver sends.
        /// </summary>
        const DriverType Intellect = (DriverType)(int)SenderHelper.Drivers.Intellect;

        [Fact]
        public void DriverModulesAreServedOnTheirTransports()
        {
            using (var container = new Builder().BuildIocContainer())
            {
                var drivers = container.Resolve<IDriversProvider>();
                var intellect = drivers.GetDriverEntity(Intellect);

                // Messager serves pipe drivers, in host mode those that support it.
                Assert.Equal(TransportType.Pipe, intellect.Transport);
                Assert.True(intellect.SupportDriverHost);
                Assert.Equal(TransportType.Msmq, drivers.GetDriverEntity(DriverType.Domination).Transport);
                Assert.Equal(TransportType.Msmq, drivers.GetDriverEntity(DriverType.GalvoRiaB).Transport);
                // the recorders whose logins the motion report and the marker window read
                Assert.IsAssignableFrom<IDriverEntityServerType>(drivers.GetDriverEntity(DriverType.SMOTRETCH));
                // SMOTRETCH and reg resolve to one and the same entity instance.
                Assert.Same(drivers.GetDriverEntity(DriverType.SMOTRETCH), drivers.GetDriverEntity(DriverType.reg));
                // A driver type with no registered module gives null, not an exception.
                Assert.Null(drivers.GetDriverEntity(DriverType.Trassir));
            }
        }

        [Fact]
        public void IntellectCamerasAreKeptUnderTheClientsKey()
        {
            using (var container = new Builder().BuildIocContainer())
            {
                var drivers = container.Resolve<IDriversProvider>();
                // The camera is stored under its IP and index for the driver. Index 3 was never
                // added, so that lookup finds nothing.
                var camera = drivers.AddNewCamera(new DeviceInfo { Ip = "127.0.0.1", Index = 2, Name = "Вход", Driver = Intellect }, Intellect);

                Assert.Same(camera, drivers.GetCameraByIndex("127.0.0.1", 2, Intellect));
                Assert.Null(drivers.GetCameraByIndex("127.0.0.1", 3, Intellect));
                // Disposing the driver entity drops its cameras, so the same lookup afterwards
                // returns null.
                drivers.GetDriverEntity(Intellect).Dispose();
                Assert.Null(drivers.GetCameraByIndex("127.0.0.1", 2, Intellect));
            }
        }
    }
}
