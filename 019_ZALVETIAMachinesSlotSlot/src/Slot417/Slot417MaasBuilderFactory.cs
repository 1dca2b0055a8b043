/*
 * Supplies the Slot417 game setup to the framework: it reports a horizontal starting orientation
 * and, on each Create call, builds a Slot417Builder around a fresh SlotBootstrapper.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot417 {
public class Slot417MaasBuilderFactory : IComponentsBuilderFactory
{
    public GameOrientation InitialOrientation
    {
        get
        {
            return GameOrientation.Horizontal;
        }
    }

    /// <summary>
    /// A new bootstrapper and builder pair is made per call, bound to the lifetime scope passed in.
    /// </summary>
    public ICommonComponentsBuilder Create(ILifetimeScope scope) => new Slot417Builder(new SlotBootstrapper(scope));
}
}
