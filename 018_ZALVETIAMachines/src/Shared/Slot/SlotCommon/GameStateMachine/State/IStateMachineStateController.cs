using System;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State
{
    /// <summary>What a machine does when one state of its game state machine is entered; let go when disposed.</summary>
    public interface IStateMachineStateController : IDisposable
    {
        void Attach(IStateMachineStateHolder states);
    }
}
