/*
 * Registers the Android Facebook services in Autofac on top of FacebookModuleBase. AndroidFacebook
 * is a singleton built from the activity, lifecycle, settings, API and app-events registrations.
 * Consumers get it as IFacebook, through a facade over an active-object decorator that uses the
 * scheduler given to the constructor.
 */
using System.Threading.Tasks;
using Autofac;
using Facebook.Common;
using Facebook.XA;
using Facebook.XA.Enumerations;
using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Android.CompositionModules
{
    public class AndroidFacebookModule : ZALVETIA.Common.CompositionModules.FacebookModuleBase
    {
        private readonly TaskScheduler _scheduler;

        public AndroidFacebookModule(TaskScheduler scheduler, Slots.Common.Config.IDynamicConfig dynamicConfig) : base(dynamicConfig)
        {
            _scheduler = scheduler;
        }

        protected override void Load(Autofac.ContainerBuilder builder)
        {
            // The base registrations come first. Where the base registers the same service,
            // Autofac resolves the last registration by default, so the ones below take
            // precedence.
            base.Load(builder);
            // ExternallyOwned keeps the container from disposing these instances.
            builder.RegisterType<DefaultSocialNetworkTrackingController>().As<ISocialNetworkTrackingController>().ExternallyOwned();
            builder.RegisterType<DefaultSocialNetworkTrackingVerifier>().As<ISocialNetworkTrackingVerifier>().ExternallyOwned();
            
            builder.RegisterType<AndroidFacebookApi>().As<IFacebookApi>().SingleInstance();
            builder.Register(c => new AndroidFacebook(c.Resolve<global::Android.App.Activity>(), c.Resolve<IActivityLifecycle>(), c.Resolve<AndroidFacebookSettings>(), c.Resolve<IFacebookApi>(), c.Resolve<IAppEvents>())).SingleInstance();

            builder.Register(c => new FacebookFacade(new FacebookActiveObjectDecorator(c.Resolve<AndroidFacebook>(), _scheduler)))
                .As<IFacebook>()
                .SingleInstance();
            // Copies the shared FacebookSettings and adds Android-only options: fixed
            // data-processing options, native share dialogs, native login and a final true flag.
            // It is not marked SingleInstance, so each resolution builds a new object.
            builder.Register(c =>
            {
                var src = c.Resolve<FacebookSettings>();
                var dataProcessingOptions = new DataProcessingOptions(new[] { "LDU" }, new int?(0), new int?(0));

                return new AndroidFacebookSettings(
                    src.AppId,
                    src.AppNamespace,
                    src.ApiVersion,
                    src.Timeout,
                    src.FriendsLimit,
                    dataProcessingOptions,
                    src.ClientToken,
                    src.EnforceSessionChecking,
                    ShareDialogMode.Native,
                    ShareDialogMode.Native,
                    AndroidLoginBehavior.Native,
                    true);
            });
            builder.RegisterType<AndroidAppEvents>().As<IAppEvents>().ExternallyOwned();
        }
    }
}
