using Autofac;
using Slots.Common.Screen;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace ZALVETIA.Machines.Slot.Factory
{
    /// <summary>
    /// A machine's builder made over the machine's lifetime scope, with the orientation its game starts in.
    /// </summary>
    public interface IComponentsBuilderFactory
    {
        GameOrientation InitialOrientation { get; }

        ICommonComponentsBuilder Create(ILifetimeScope scope);
    }
}
