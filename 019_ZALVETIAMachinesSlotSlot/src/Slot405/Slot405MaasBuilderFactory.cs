/*
 * Supplies the Slot405 component builder: the game starts in horizontal orientation, and each
 * Create call wraps the given Autofac scope in a new SlotBootstrapper that is passed to a new
 * Slot405Builder.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using Evtero.Utils;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot405
{
    public class Slot405MaasBuilderFactory : IComponentsBuilderFactory
    {
        public GameOrientation InitialOrientation => GameOrientation.Horizontal;

        public ICommonComponentsBuilder Create(ILifetimeScope scope)
        {
            return new Slot405Builder(new SlotBootstrapper(scope));
        }
    }
}
