/*
 * Supplies the Slot421 game's component builder by wrapping the given Autofac lifetime scope in a
 * SlotBootstrapper, and declares that the game starts in portrait orientation.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot421
{
    public class Slot421MaasBuilderFactory: IComponentsBuilderFactory
    {
        public GameOrientation InitialOrientation { get; } = GameOrientation.Portrait;

        public ICommonComponentsBuilder Create(ILifetimeScope scope)
            => new Slot421Builder(new SlotBootstrapper(scope));
    }
}
