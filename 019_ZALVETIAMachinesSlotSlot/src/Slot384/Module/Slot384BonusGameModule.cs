/*
 * Registers the Slot384 bonus game's parts with Autofac: controllers, providers, filters, game
 * mechanics and a storage data provider. Load calls the four registration helpers and then adds
 * the storage provider. Controllers are created anew for each resolve. Every other type here is
 * shared once per lifetime scope, so providers, filters and mechanics resolved within one scope
 * see the same instances.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Slot.Slot384.Bonus.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot384.Bonus.DataProviders;
using ZALVETIA.Machines.Slot.Slot.Slot384.Bonus.Filters;
using ZALVETIA.Machines.Slot.Slot.Slot384.Bonus.GameMechanics;
using ZALVETIA.Machines.Slot.Slot.Slot384.Bonus.Providers;
using GameMechanicsProcessor = ZALVETIA.Machines.Slot.Slot.Slot384.Bonus.GameMechanics.Slot384GameMechanicProcessor;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Module
{
    public class Slot384BonusGameModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            RegisterControllers(builder);
            RegisterProviders(builder);
            RegisterFilters(builder);
            RegisterGameMechanics(builder);
            
            builder.RegisterType<Slot384BonusStorageDataProvider>().InstancePerLifetimeScope();
        }

        private void RegisterGameMechanics(ContainerBuilder builder)
        {
            // All three mechanics use one interface. In Autofac, resolving a collection of
            // ISlot384GameMechanic yields all three, while a single resolve gets the last one
            // registered, the green mechanic.
            builder.RegisterType<Slot384BlueGameMechanic>().As<ISlot384GameMechanic>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384RedGameMechanic>().As<ISlot384GameMechanic>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384GreenGameMechanic>().As<ISlot384GameMechanic>().InstancePerLifetimeScope();
            
            builder.RegisterType<GameMechanicsProcessor>().As<ISlot384GameMechanicProcessor>().InstancePerLifetimeScope();
        }

        private void RegisterFilters(ContainerBuilder builder)
        {
            // Same pattern as the mechanics: all three filters are exposed as
            // ISlot384GameMechanicDataFilter, and here the blue filter is registered last.
            builder.RegisterType<Slot384GreenGameMechanicDataFilter>().As<ISlot384GameMechanicDataFilter>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384RedGameMechanicDataFilter>().As<ISlot384GameMechanicDataFilter>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384BlueGameMechanicDataFilter>().As<ISlot384GameMechanicDataFilter>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot384GameMechanicsDataFilterProcessor>().As<ISlot384GameMechanicDataFilterProcessor>().InstancePerLifetimeScope();
        }

        private void RegisterProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot384HolderProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384StartBonusPopupDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384BonusGameDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384BoardPositionProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384FakeRewardGenerator>().InstancePerLifetimeScope();
        }

        private void RegisterControllers(ContainerBuilder builder)
        {
            // InstancePerDependency gives each consumer and each resolve its own controller
            // instance, unlike the scoped providers.
            builder.RegisterType<Slot384BonusMainController>().InstancePerDependency();
            builder.RegisterType<Slot384BonusPopupController>().InstancePerDependency();
            builder.RegisterType<Slot384MegaWinPopupController>().InstancePerDependency();
            builder.RegisterType<Slot384GameController>().InstancePerDependency();
            builder.RegisterType<Slot384BonusStateController>().InstancePerDependency();
            builder.RegisterType<Slot384BonusUiController>().InstancePerDependency();
            builder.RegisterType<Slot384GameController>().InstancePerDependency();
        }
    }
}
