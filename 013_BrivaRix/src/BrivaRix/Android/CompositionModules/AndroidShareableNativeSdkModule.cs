/*
 * Registers the shareable native SDK and its renderer state provider as container singletons, so
 * all consumers share one of each.
 */
using Autofac;
using ZALVETIA.Android.ShareableSlots;
using Slots.Common;

namespace BrivaRix.Android.CompositionModules;

public class AndroidShareableNativeSdkModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ShareableNativeSdk>().As<IShareableNativeSdk>().SingleInstance();
        builder.RegisterType<ShareableRendererStateProvider>().As<IShareableRendererStateProvider>().SingleInstance();
    }
}
