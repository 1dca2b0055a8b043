/*
 * Builds on the inherited slot container setup and then registers this slot's spin-stop workers
 * under named animation keys: one worker type serves both the regular and scatter names.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot318.Animations;

namespace ZALVETIA.Machines.Slot.BootstrapperModules
{
	public class Slot318BuilderModule : Slot307BuilderModule
	{
		protected override void Load(ContainerBuilder builder)
		{
			// Runs first so these later named registrations win over any the base registers under
			// the same names, since Autofac resolves the last one.
			base.Load(builder);

			builder.RegisterType<Slot318RegularSpinStopWorker>()
				.Named<IWorker>(RegularAnimation)
				.InstancePerLifetimeScope();

			builder.RegisterType<Slot318RegularSpinStopWorker>()
				.Named<IWorker>(ScatterAnimation)
				.InstancePerLifetimeScope();

			// The sound model argument is taken from the registration keyed "FreeSpinsSounds".
			builder.RegisterType<Slot318FreeSpinStopWorker>()
				.Named<IWorker>(FreeSpinAnimation)
				.WithParameter(ResolvedParameter.ForKeyed<IReelSoundModel>("FreeSpinsSounds"))
				.InstancePerLifetimeScope();
		}
	}
}
