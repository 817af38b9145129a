/*
 * Registers one shared IntellectDriverEntity with Autofac under every interface it implements.
 */
using Autofac;

namespace Intellect.Module
{
	public class Registration : Autofac.Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);
			builder.RegisterType<IntellectDriverEntity>().AsImplementedInterfaces().SingleInstance();
		}
	}
}
