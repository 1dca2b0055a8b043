/*
 * Builds the Slot411 components for a lifetime scope by wrapping the scope in a SlotBootstrapper
 * and handing it to Slot411Builder, and reports that the game starts in horizontal orientation.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot411
{
    public class Slot411MaasBuilderFactory : IComponentsBuilderFactory
    {
        public GameOrientation InitialOrientation => GameOrientation.HORIZONTAL;
        public ICommonComponentsBuilder Create(ILifetimeScope scope)
        {
            return new Slot411Builder(new SlotBootstrapper(scope));
        }
    }
}
