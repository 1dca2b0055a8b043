/*
 * Autofac module whose Load registers no services.
 */
using Autofac;

namespace ZALVETIA.Android.Common.Analytics.NativeCrashHandler
{
    public class AndroidNativeCrashHandlerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
        }
    }
}
