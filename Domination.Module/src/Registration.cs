/*
 * Autofac module that registers both driver entities as single shared instances under every
 * interface they implement, so the container creates each one only once.
 */
using Autofac;

namespace Domination.Module
{
    public class Registration : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<DominationDriverEntity>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<GalvoRiaBDriverEntity>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
