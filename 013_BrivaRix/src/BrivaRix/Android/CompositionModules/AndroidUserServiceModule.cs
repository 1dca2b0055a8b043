/*
 * Adds Android strategies to the common user-service registrations: login tracking, device and
 * advertising data, authentication context, registration and account deletion. The registration
 * and deletion strategies are also plugged into the standalone registration module.
 */
using Android.App;
using Autofac;
using ZALVETIA.Common.BootstrapperModules;
using UserService;
using UserService.Authentication;
using UserService.Authentication.Android;
using UserService.InstallationTracking;
using UserService.Login.LoginOverRegistration.Registration;
using UserService.Logout;
using UserService.Registration;
using UserService.Android;
using UserService.Registration.Standalone.Android;

namespace BrivaRix.Android.CompositionModules
{
    public class AndroidUserServiceModule : UserServiceCommonModule
    {
        private readonly Activity _activity;

        public AndroidUserServiceModule(Activity activity)
        {
            _activity = activity;
        }

        protected override void Load(ContainerBuilder builder)
        {
            // Runs first, so the Android registrations below take precedence wherever they
            // register the same service as the base.
            base.Load(builder);

            builder.RegisterType<TrackAndroidLogin>().As<ITrackLoginStrategy>().ExternallyOwned();

            // Built once at load time from the activity passed to the constructor, so all
            // consumers share this instance.
            builder.RegisterInstance(new AdvertisingIdProvider(_activity)).As<IAdvertisingIdProvider>().ExternallyOwned();
            builder.RegisterType<DeviceInfoProvider>().As<IAndroidDeviceInfoProvider>().ExternallyOwned();
            builder.RegisterType<AndroidAuthenticationContextProvider>().As<IAuthenticationContextProvider<IAndroidAuthenticationContext>>().SingleInstance();
            builder.RegisterType<AndroidDeleteAccountStrategy>().As<IDeleteAccountStrategy>().ExternallyOwned();

            builder.RegisterType<AndroidUserRegistrationStrategy>().As<IRegistrationStrategy>().ExternallyOwned();
            // Uses the same two concrete types registered above as its generic arguments.
            builder.RegisterModule<StandaloneRegistrationModule<AndroidUserRegistrationStrategy, AndroidDeleteAccountStrategy>>();
        }
    }
}
