using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Slots.Common;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Events;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra
{
    /// <summary>
    /// The free spins popups' common part: their data, the popup controller, the workers that the machines' flows
    /// name (Popup_TriggerFreeSpins_ShowPopup, Popup_EndFreeSpins_ShowPopup: the start and end popups the structure's
    /// modules register; the start's tells the slot it opens) and the end popup chosen by the free spins' win.
    /// </summary>
    public class FreeSpinPopupsCommonModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FreeSpinsPopupDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<FreeSpinsSeparatePopupController>().ExternallyOwned();
            builder.RegisterType<SeparatePopupsFreeSpinsEndSelector>().As<IFreeSpinEndPopupController>().InstancePerLifetimeScope();
            builder.Register(c =>
                {
                    var popup = c.Resolve<Lazy<IFreeSpinStartPopupController>>();
                    var events = c.Resolve<IEventAggregator>();
                    return new ShowPopupWorker(token =>
                    {
                        events.SendMessage<StartFreeSpinsPopupEvents.Opened>();
                        return popup.Value.ShowPopupAsync(token);
                    });
                })
                .Named<IWorker>("Popup_TriggerFreeSpins_ShowPopup").InstancePerLifetimeScope();
            builder.Register(c =>
                {
                    var popup = c.Resolve<Lazy<IFreeSpinEndPopupController>>();
                    return new ShowPopupWorker(token => popup.Value.ShowPopupAsync(token));
                })
                .Named<IWorker>("Popup_EndFreeSpins_ShowPopup").InstancePerLifetimeScope();
        }

        /// <summary>Shows a popup (its controller made when first shown) and waits until it has closed.</summary>
        private sealed class ShowPopupWorker : IWorker
        {
            private readonly Func<CancellationToken, Task> _show;

            public ShowPopupWorker(Func<CancellationToken, Task> show)
            {
                _show = show;
            }

            public Task DoWorkAsync(CancellationToken token) => _show(token);
        }
    }
}
