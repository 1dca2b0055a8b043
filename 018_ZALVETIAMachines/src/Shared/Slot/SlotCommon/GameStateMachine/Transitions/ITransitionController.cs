using System;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions
{
    /// <summary>What a machine does while one transition of its game state machine runs; let go when disposed.</summary>
    public interface ITransitionController : IDisposable
    {
        void Attach(IStateMachineTransitionHolder transitions);
    }
}
