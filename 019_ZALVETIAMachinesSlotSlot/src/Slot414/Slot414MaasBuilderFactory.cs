/*
 * Supplies the components builder for this slot in portrait orientation, wrapping the Autofac
 * lifetime scope in a SlotBootstrapper from which the returned Slot414Builder is built.
 */
using Autofac;

using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Slot.Factory;
using Slots.Common.Screen;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot414
{
    public class Slot414MaasBuilderFactory : IComponentsBuilderFactory
    {
        public GameOrientation InitialOrientation => GameOrientation.PORTRAIT;

        public ICommonComponentsBuilder Create(ILifetimeScope scope)
        {
            SlotBootstrapper bs = new SlotBootstrapper(scope);
            return new Slot414Builder(bs);
        }
    }
}
