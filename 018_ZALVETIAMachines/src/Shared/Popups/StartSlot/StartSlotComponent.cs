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
    /// Runs the machine's start steps (the start controllers its modules register) once the slot has started, one
    /// after the other, with the slot's token; a step that fails is logged and the next runs.
    /// </summary>
    public class StartSlotComponent : SlotComponent
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(StartSlotComponent));

        private readonly IStartSlotController[] _controllers;

        public StartSlotComponent(IEnumerable<IStartSlotController> controllers)
        {
            _controllers = controllers.ToArray();
        }

        public override void Initialize()
        {
            base.Initialize();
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
