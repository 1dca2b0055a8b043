/*
 * Switches the multi-mode slot to the mode given as bgModeId each time the game state machine
 * fires its init-to-idle transition, in addition to the base component's own subscriptions.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using Evtero.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot409;

public class Slot409SlotSwitcherComponent : MultiModeSwitcherInitComponent
{
    private readonly int _bgModeId;
    private readonly IGameStateMachine<SpinResponse> _gameStateMachine;

    public Slot409SlotSwitcherComponent(int bgModeId,
        MultiModeSlotSwitcherBase switcher,
        IGameStateMachine<SpinResponse> gameStateMachine)
        : base(switcher)
    {
        _bgModeId = bgModeId;
        _gameStateMachine = gameStateMachine;
    }

    public override void Subscribe()
    {
        base.Subscribe();
        _gameStateMachine.GetInitToIdle().Triggered += Switch;
    }

    public override void Unsubscribe()
    {
        base.Unsubscribe();
        // Removes the handler that Subscribe added; a method group for the same instance and
        // method compares equal, so this detaches it.
        _gameStateMachine.GetInitToIdle().Triggered -= Switch;
    }

    private void Switch(Event e) => Switcher.Switch(_bgModeId);
}
