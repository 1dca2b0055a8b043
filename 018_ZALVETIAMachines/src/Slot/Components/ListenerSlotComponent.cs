using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>A slot component that hears the slot's messages (the IListener&lt;T&gt; it implements) while it is subscribed.</summary>
    public abstract class ListenerSlotComponent : SlotComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }
    }

    /// <summary>A listening slot component of a slot whose spin results and game state machine are of its own types.</summary>
    public abstract class ListenerSlotComponent<TSpinResult, TStateMachine> : ListenerSlotComponent
        where TSpinResult : SpinResult
        where TStateMachine : GameStateMachine<SpinResponse>
    {
        protected new TSpinResult SpinResult => base.SpinResult as TSpinResult;

        protected new TStateMachine GameStateMachine => base.GameStateMachine as TStateMachine;
    }
}
