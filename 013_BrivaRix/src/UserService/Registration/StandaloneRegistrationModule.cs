using Autofac;
using UserService.Login.LoginOverRegistration.Registration;
using UserService.Logout;

namespace UserService.Registration
{
    /// <summary>
    /// Registers the platform's standalone registration and delete-account strategies by their own
    /// types, and the activator that hands them to the registration facade.
    /// </summary>
    public class StandaloneRegistrationModule<TRegistrationStrategy, TDeleteAccountStrategy> : Module
        where TRegistrationStrategy : IRegistrationStrategy
        where TDeleteAccountStrategy : IDeleteAccountStrategy
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TRegistrationStrategy>().AsSelf().SingleInstance();
            builder.RegisterType<TDeleteAccountStrategy>().AsSelf().SingleInstance();
            builder.RegisterType<StandaloneRegistrationModuleActivator<TRegistrationStrategy, TDeleteAccountStrategy>>().AsSelf().SingleInstance();
        }
    }
}
