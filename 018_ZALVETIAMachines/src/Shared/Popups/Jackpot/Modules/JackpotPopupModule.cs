using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers.Popup;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers.Show;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Factory;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Modules
{
    /// <summary>
    /// One jackpot popup type (mini, major...) on the shared popup: its factory and its show controller, which opens
    /// it by JackpotPopupControllerAutoCloseWithButton (made by the popup manager, externally owned). The machines
    /// name how their popups close; the one structure the program holds is the auto close with its
    /// button, and every structure closes so here (a reading).
    /// </summary>
    public class JackpotPopupModule : Module
    {
        private readonly string _jackpotTypeKey;

        public JackpotPopupModule(string jackpotTypeKey, PopupClosingStructureType closingStructureType = PopupClosingStructureType.Default)
        {
            _jackpotTypeKey = jackpotTypeKey;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<JackpotPopupFactory>()
                .As<IJackpotPopupFactory>()
                .WithParameter(new TypedParameter(typeof(string), _jackpotTypeKey))
                .InstancePerLifetimeScope();
            builder.RegisterType<JackpotShowPopupController<JackpotPopupControllerAutoCloseWithButton>>()
                .As<IJackpotShowPopupController>()
                .WithParameter(new TypedParameter(typeof(string), _jackpotTypeKey))
                .InstancePerLifetimeScope();
            builder.RegisterType<JackpotPopupControllerAutoCloseWithButton>().ExternallyOwned();
        }
    }
}
