/*
 * Reports a vertical starting orientation and creates the Slot408 components builder over a
 * bootstrapper that wraps the given Autofac lifetime scope.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Factory.Components;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot408
{
	public class Slot408MaasBuilderFactory : IComponentsBuilderFactory
	{
		public GameOrientation InitialOrientation => GameOrientation.Vertical;

		public ICommonComponentsBuilder Create(ILifetimeScope scope)
		{
			return new Slot408Builder(new SlotBootstrapper(scope));
		}
	}
}
