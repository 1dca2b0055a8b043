using Autofac;
using Autofac.Builder;

namespace ZALVETIA.Common.Bootstrapper
{
    /// <summary>
    /// Registers a service by its implementation's type, made by the container.
    /// </summary>
    public static class ContainerBuilderExtensions
    {
        public static IRegistrationBuilder<TImplementation, ConcreteReflectionActivatorData, SingleRegistrationStyle> Register<TService, TImplementation>(
            this ContainerBuilder builder)
            where TImplementation : TService
        {
            return builder.RegisterType<TImplementation>().As<TService>();
        }
    }
}
