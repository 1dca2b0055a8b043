/*
 * Picks which of three background states the slot control node shows by posting one state-machine
 * event. The choice comes from three conditions that are looked up once at construction. The node
 * itself is looked up lazily on first use.
 */
using System;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Scene;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Background;

public class Slot455BackgroundController
{
    private readonly Lazy<ControlNode> _background;
    private readonly ICondition _isReSpins;
    private readonly ICondition _isReSpinsEnd;
    private readonly ICondition _isFreeSpins;

    public Slot455BackgroundController(ISlotSceneProvider sceneProvider, IConditionProvider conditionProvider)
    {
        // The lookup runs on the first access to Value, so the scene need not be loaded when the
        // controller is built.
        _background = new Lazy<ControlNode>(() =>
            sceneProvider.SlotScene.FindById<ControlNode>("slot_ctrl")
        );

        _isReSpins = conditionProvider.GetCondition<ICondition>("IsReSpins");
        _isReSpinsEnd = conditionProvider.GetCondition<ICondition>("IsReSpinsEnd");
        _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
    }

    public void ChangeBackground()
    {
        // Respins take priority only while their end condition is unsatisfied. For example, if
        // respins are on and the end condition is satisfied, control falls through to the
        // free-spins check and then to "bg".
        if (_isReSpins.IsSatisfied() && !_isReSpinsEnd.IsSatisfied())
        {
            _background.Value.PostStateMachineEvent("rs");
            return;
        }

        if (_isFreeSpins.IsSatisfied())
        {
            _background.Value.PostStateMachineEvent("fs");
            return;
        }

        _background.Value.PostStateMachineEvent("bg");
    }
}
