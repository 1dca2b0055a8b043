using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XLog;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Popups.StartSlot
{
    /// <summary>
    /// Runs the machine's start steps (its start popup where it registers one, then the start controllers its modules
    /// register) once the slot has started, one after the other, with the slot's token; a step that fails is logged and the next runs.
    /// </summary>
    public class StartSlotComponent : SlotComponent
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(StartSlotComponent));

        private readonly IStartSlotController[] _controllers;
        private readonly ShowStartSlotPopupController[] _popupControllers;

        public StartSlotComponent(IEnumerable<IStartSlotController> controllers,
            IEnumerable<ShowStartSlotPopupController> popupControllers = null)
        {
            _popupControllers = popupControllers?.ToArray() ?? new ShowStartSlotPopupController[0];
            _controllers = _popupControllers.Concat(controllers).ToArray();
        }

        public override void Initialize()
        {
            base.Initialize();
            foreach (var popupController in _popupControllers)
                popupController.ResourceFactory = MachineEnvironment.ResourceFactory;
            _ = StartAsync(MachineEnvironment.CancellationTokenSource?.Token ?? CancellationToken.None);
        }

        private async Task StartAsync(CancellationToken token)
        {
            foreach (var controller in _controllers)
            {
                if (token.IsCancellationRequested)
                    return;
                try
                {
                    await controller.StartAsync(token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception exception)
                {
                    Log.Error("A start step failed", exception);
                }
            }
        }
    }
}
