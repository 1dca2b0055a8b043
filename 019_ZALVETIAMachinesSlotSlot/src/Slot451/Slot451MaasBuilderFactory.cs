/*
 * Supplies this machine's component builder: each Create call wraps the given Autofac lifetime
 * scope in a new SlotBootstrapper, passes it to a new Slot451Builder, and the game starts in
 * horizontal orientation.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot451
{
    public class Slot451MaasBuilderFactory : IComponentsBuilderFactory
    {
        public GameOrientation InitialOrientation => GameOrientation.Horizontal;

        public ICommonComponentsBuilder Create(ILifetimeScope scope)
        {
            return new Slot451Builder(new SlotBootstrapper(scope));
        }
    }
}
