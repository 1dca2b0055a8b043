/*
 * Returns portrait as the start orientation, and each Create call builds a Slot442Builder around a
 * new SlotBootstrapper wrapping the given Autofac lifetime scope.
 */
using Autofac;
using Slots.Common.Screen;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot442
{
    public class Slot442MaasBuilderFactory : IComponentsBuilderFactory
    {
        public GameOrientation InitialOrientation => GameOrientation.Portrait;

        public ICommonComponentsBuilder Create(ILifetimeScope scope)
        {
            return new Slot442Builder(new SlotBootstrapper(scope));
        }
    }
}
