using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using ClientLibraries.Common.Logger;
using ClientLibraries.Common.PersistentStorage;
using ClientLibraries.Common.TimeZoneFormatter;
using Slots.Common.AppsFlyer;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Telrania.Http;
using Telrania.Serialization;
using UserService;
using UserService.API.InstallationTrackingService;
using UserService.API.Login;
using UserService.API.Login.ConsentService;
using UserService.API.Registration.External;
using UserService.API.Registration.InstallationToken;
using UserService.API.Registration.Standalone;
using UserService.Authentication;
using UserService.Authorization;
using UserService.Connect;
using UserService.Login;
using UserService.Login.Consents;
using UserService.Login.LoginOverRegistration;
using UserService.Login.LoginOverRegistration.Registration;
using UserService.Login.RefreshLastSession;
using UserService.Logout;
using UserService.Observers;
using UserService.Registration.External;
using XLog;

namespace ZALVETIA.Common.BootstrapperModules
{
    /// <summary>
    /// The user-service registrations every platform shares: the service APIs on the user-service
    /// url of the dynamic config, the stored session and device guid, the login, connect and logout
    /// flows and the facade over them. A platform module adds its device-info, login-tracking and
    /// registration strategies on top.
    /// </summary>
    public class UserServiceCommonModule : Module
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(UserServiceCommonModule));

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterInstance(new UserServiceConfig("authorization", "device-guid", "sessionToken"));
            builder.RegisterType<XLogAdapter>().As<ClientLibraries.Common.Logger.ILogger>().SingleInstance();
            builder.RegisterType<StandardTimeZoneFormatter>().As<ITimeZoneFormatter>().SingleInstance();
            // The session and the device guid are kept in files under the application's data folder.
            builder.Register(c =>
                {
                    var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UserService");
                    // The storage writes its files into the folder as it finds it.
                    Directory.CreateDirectory(folder);
                    return new NetFrameworkPersistentStorage(folder, c.Resolve<IDtoFormatter>());
                })
                .As<IPersistentStorage>()
                .SingleInstance();

            builder.Register(c =>
                {
                    var deviceInfo = c.Resolve<ILantavexDeviceInfo>();
                    // The install's AppsFlyer id, once the edition's AppsFlyer has read it (none without one).
                    var appsFlyer = c.ResolveOptional<AppsFlyerBase>();
                    return new ClientInfo(async () => appsFlyer == null ? null : await appsFlyer.GetAppsFlyerIdAsync())
                    {
                        ClientVersion = deviceInfo.ApplicationVersion,
                        ClientLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                        ContainerType = "native",
                        PlatformType = deviceInfo.UserServicePlatform,
                        MarketType = deviceInfo.MarketType,
                        DeviceRamTotal = (int)deviceInfo.RamTotal
                    };
                })
                .As<IClientInfo>()
                .SingleInstance();

            builder.RegisterType<AuthorizationContextProvider>().As<IAuthorizationContextProvider>().SingleInstance();
            builder.RegisterType<DeviceGuidProvider>().As<IDeviceGuidProvider>().SingleInstance();
            builder.RegisterType<InstallationTokenProvider>().As<IInstallationTokenProvider>().SingleInstance();

            // Sign-in and refresh calls go out on the plain HTTP service; calls made for a signed-in
            // user go through the decorator that adds the session token and renews it on 401.
            builder.Register(c => new AuthorizedHttpServiceDecorator(c.Resolve<IHttpService>(), c.Resolve<IAuthorizationFacade>()))
                .SingleInstance();
            builder.Register(c => new LoginServiceApi(BaseUrl(c), c.Resolve<IHttpService>(), c.Resolve<IDtoFormatter>()))
                .As<ILoginService>().SingleInstance();
            builder.Register(c => new ConsentServiceApi(BaseUrl(c), c.Resolve<IHttpService>(), c.Resolve<IDtoFormatter>()))
                .As<IConsentServiceApi>().SingleInstance();
            builder.Register(c => new InstallationTrackingServiceApi(BaseUrl(c), c.Resolve<IHttpService>(), c.Resolve<IDtoFormatter>()))
                .As<IInstallationTrackingService>().SingleInstance();
            builder.Register(c => new UserInfoServiceApi(BaseUrl(c), c.Resolve<AuthorizedHttpServiceDecorator>(), c.Resolve<IDtoFormatter>()))
                .As<IUserInfoService>().SingleInstance();
            builder.Register(c => new MobileUserRegistrationServiceApi(BaseUrl(c), c.Resolve<AuthorizedHttpServiceDecorator>(), c.Resolve<IHttpService>(), c.Resolve<IDtoFormatter>()))
                .As<IMobileUserRegistrationService>().SingleInstance();
            builder.Register(c => new InstallationTokenUserRegistrationServiceApi(BaseUrl(c), c.Resolve<IHttpService>(), c.Resolve<IDtoFormatter>()))
                .As<IInstallationTokenUserRegistrationServiceApi>().SingleInstance();
            builder.Register(c => new ExternalUserRegistrationApiService(BaseUrl(c), c.Resolve<AuthorizedHttpServiceDecorator>(), c.Resolve<IHttpService>(), c.Resolve<IDtoFormatter>()))
                .As<IExternalUserRegistrationApiService>().SingleInstance();

            // Only the player answers a required consent: with no one to ask it, the login stops
            // there and nothing is answered on the player's behalf.
            builder.Register(c => new UserInfoProvider((first, consent, token) =>
                    Task.FromException<IDictionary<string, object>>(new InvalidOperationException("The consent needs the player's answer"))))
                .As<IUserInfoProvider>().SingleInstance();
            builder.RegisterType<UserConsentModelValidator>().As<IUserConsentModelValidator>().SingleInstance();
            builder.RegisterType<UserConsentManager>().As<IUserConsentManager>().SingleInstance();

            builder.RegisterType<RegistrationFacade>().As<IRegistrationFacade>().SingleInstance();
            builder.RegisterType<RefreshLastSessionStrategy>().As<IRefreshLastSessionStrategy>().SingleInstance();
            builder.RegisterType<AuthorizationFacade>().As<IAuthorizationFacade>().SingleInstance();
            builder.RegisterType<LoginOverRegistrationStrategy>().As<ILoginOverRegistrationStrategy>().SingleInstance();
            builder.Register(c => new DefaultInstallationTrackingObserver(e => Log.Error("Login tracking failed", e)))
                .As<IInstallationTrackingObserver>().SingleInstance();
            builder.RegisterType<DefaultLoginFlow>().As<ILoginFlow>().SingleInstance();
            builder.RegisterType<DefaultConnectFlow>().As<IConnectFlow>().SingleInstance();
            builder.RegisterType<DefaultLogoutFlow>().As<ILogoutFlow>().SingleInstance();
            builder.RegisterType<ExternalConnectStrategy>().As<IExternalConnectStrategy>().SingleInstance();
            builder.RegisterType<UserServiceFacade>().As<IUserServiceFacade>().SingleInstance();
        }

        private static string BaseUrl(IComponentContext c)
        {
            return c.Resolve<IDynamicConfig>().GetValue<string>("servers:user_service_url");
        }
    }
}
