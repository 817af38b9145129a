using System.Windows.Threading;
using Autofac;
using Universal.Common;
using UniversalClient.Implements;

namespace UniversalClient.Common
{
    /// <summary>
    /// Builds the client's container: one instance of each service and the driver modules that
    /// register their driver entities. Runs on the UI thread, whose dispatcher the services get.
    /// </summary>
    public class Builder
    {
        public IContainer BuildIocContainer()
        {
            var builder = new ContainerBuilder();

            builder.RegisterInstance(Dispatcher.CurrentDispatcher);
            builder.RegisterType<Logger>().As<ILogger>().SingleInstance();
            builder.RegisterType<DriversProvider>().As<IDriversProvider>().SingleInstance();
            builder.RegisterType<ClientChannelService>().As<IChannelService>().SingleInstance();
            builder.RegisterType<Polyscreen>().As<IPolyscreen>().SingleInstance();
            builder.RegisterType<Messager>().As<IUCmessager>().SingleInstance();
            builder.RegisterType<VideoWindowsProvider>().As<IVideoWindowsProvider>().SingleInstance();
            builder.RegisterType<DecoderAdapter>().As<IDecoderAdapter>().SingleInstance();
            builder.RegisterType<ClientContext>().As<IClientContext>().SingleInstance();

            builder.RegisterModule(new Domination.Module.Registration());
            builder.RegisterModule(new Intellect.Module.Registration());

            return builder.Build();
        }
    }
}
