/*
 * Plugs 405's wheel game processor into 369's wheel module by overriding the module's hook for
 * registering that processor.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Slot.Slot369.Modules;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot405.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot405.Module
{
    /// <summary>369's wheel with 405's game processor (its character's anticipation), on the MEGA social jackpot's anticipation as 369's.</summary>
    public class Slot405WheelModule : Slot369WheelModule
    {
        protected override void RegisterWheelGameProcessor(ContainerBuilder builder)
        {
            // The processor is registered as Slot369WheelGameProcessor, so 369's wheel code that
            // resolves that type gets 405's processor. Its anticipation controller is the one
            // registered under the MEGA jackpot's dependency constant, looked up when the module
            // loads.
            builder.RegisterType<Slot405WheelGameProcessor>()
                .WithParameter(ResolvedParameter.ForNamed<ISocialJackpotItemAnticipationController>(
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.MEGA].JackpotDependencyConstant))
                .As<Slot369WheelGameProcessor>()
                .InstancePerLifetimeScope();
        }
    }
}
