/*
 * Registers with Autofac the Slot451 jackpot popup factory and a JackpotShowPopupController closed
 * over the Slot451 auto-close-with-button controller. Both registrations receive the jackpot type
 * key given to this module as their string constructor argument. Each is one instance per lifetime
 * scope.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers.Popup;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers.Show;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Factory;
using Evtero;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Jackpot
{
    public class Slot451JackpotPopupModule : Autofac.Module
    {
        private readonly string _jackpotTypeKey;

        public Slot451JackpotPopupModule(string jackpotTypeKey)
        {
            _jackpotTypeKey = jackpotTypeKey;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Slot451JackpotPopupFactory>()
                .As<IJackpotPopupFactory>()
                .WithParameter(new TypedParameter(typeof(string), _jackpotTypeKey))
                .InstancePerLifetimeScope();

            RegisterAutoButtonCloseStructure(builder);
        }

        private void RegisterAutoButtonCloseStructure(ContainerBuilder builder)
        {
            // The generic argument decides which per-popup controller type the show controller is
            // built with. The same key is passed to its string parameter.
            builder.RegisterType<JackpotShowPopupController<Slot451JackpotPopupControllerAutoCloseWithButton>>()
                .As<IJackpotShowPopupController>()
                .WithParameter(new TypedParameter(typeof(string), _jackpotTypeKey))
                .InstancePerLifetimeScope();
        }
    }
}
