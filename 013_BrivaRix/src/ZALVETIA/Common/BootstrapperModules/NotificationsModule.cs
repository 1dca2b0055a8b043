using Autofac;
using Slots.Common.Notifications.Analytics;

namespace ZALVETIA.Common.BootstrapperModules
{
    /// <summary>
    /// The notifications: local reminders (their failures reported to the event stream, the
    /// platform's processor posting them) and the platform's marketing push service.
    /// </summary>
    public abstract class NotificationsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            RegisterLocal(builder);
            RegisterAppboyPlatform(builder);
        }

        protected virtual void RegisterLocal(ContainerBuilder builder)
        {
            builder.RegisterType<LocalNotificationErrorEventStream>().As<ILocalNotificationErrorEventStream>().SingleInstance();
        }

        protected abstract void RegisterAppboyPlatform(ContainerBuilder builder);
    }
}
