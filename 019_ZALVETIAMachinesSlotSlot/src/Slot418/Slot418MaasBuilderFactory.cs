/*
 * Supplies the Slot418 game setup: a horizontal starting orientation, and a Slot418Builder over a
 * new SlotBootstrapper each time Create is called.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot418;

public class Slot418MaasBuilderFactory : IComponentsBuilderFactory
{
    public GameOrientation InitialOrientation => GameOrientation.Horizontal;

    public ICommonComponentsBuilder Create(ILifetimeScope scope)
    {
        return new Slot418Builder(new SlotBootstrapper(scope));
    }
}
