/*
 * Supplies the Slot450 components builder, wrapping a SlotBootstrapper over the given Autofac
 * scope, and starts the game in landscape orientation.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot450
{
    public class Slot450MaasBuilderFactory : IComponentsBuilderFactory
    {
        public GameOrientation InitialOrientation => GameOrientation.Landscape;
        public ICommonComponentsBuilder Create(ILifetimeScope scope)
        {
            return new Slot450Builder(new SlotBootstrapper(scope));
        }
    }
}
