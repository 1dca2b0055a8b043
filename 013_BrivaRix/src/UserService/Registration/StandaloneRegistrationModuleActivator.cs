using UserService.Authenticators;
using UserService.Login.LoginOverRegistration.Registration;
using UserService.Logout;

namespace UserService.Registration
{
    /// <summary>
    /// Once created, the registration facade registers and deletes standalone users through the
    /// given strategies. Created once, when the program starts.
    /// </summary>
    public class StandaloneRegistrationModuleActivator<TRegistrationStrategy, TDeleteAccountStrategy>
        where TRegistrationStrategy : IRegistrationStrategy
        where TDeleteAccountStrategy : IDeleteAccountStrategy
    {
        public StandaloneRegistrationModuleActivator(IRegistrationFacade registrationFacade,
            TRegistrationStrategy registrationStrategy,
            TDeleteAccountStrategy deleteAccountStrategy)
        {
            registrationFacade.SetRegistrationStrategy<StandaloneUserAuthenticator>(registrationStrategy);
            registrationFacade.SetDeleteAccountStrategy<StandaloneUserAuthenticator>(deleteAccountStrategy);
        }
    }
}
