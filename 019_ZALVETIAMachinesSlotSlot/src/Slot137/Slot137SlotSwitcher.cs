using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot137.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot137
{
    /// <summary>
    /// Switches machine 137 between its regular slot (the regular engine) and its re-spins' slot (every engine but the
    /// regular and the animation engine), each a scene part named by its mode ("slot_N", shown and hidden as 190's are);
    /// a switch rests the animation engine, which the anim reel engine shows again for a win. The counter panel is the
    /// free spins' animation's to drive (the switcher leaves it).
    /// </summary>
    public class Slot137SlotSwitcher : MultiModeSlotSwitcherBase, IActionSlotSwitcher
    {
        private readonly IReadOnlyList<ReelEngine> _reelEngines;
        private readonly GameComponent _slotScene;
        private readonly int _animEngineIndex;
        private readonly int _regularEngineIndex;
        private readonly ISlot137Config _config;

        public Slot137SlotSwitcher(IReadOnlyList<ReelEngine> reelEngines, ISlot137RespinCounterPanel counterPanel,
            GameComponent slotScene, int animEngineIndex, int regularEngineIndex, ISlot137Config config)
        {
            _reelEngines = reelEngines;
            _slotScene = slotScene;
            _animEngineIndex = animEngineIndex;
            _regularEngineIndex = regularEngineIndex;
            _config = config;
        }

        public override void Initialize()
        {
            ActivationControllers.Add(new SlotActivationController(_config.RegularSlotMode,
                _slotScene.FindById($"slot_{_config.RegularSlotMode}"), _reelEngines[_regularEngineIndex], "show", "hide"));
            ActivationControllers.Add(new SlotActivationController(_config.RespinSlotMode,
                _slotScene.FindById($"slot_{_config.RespinSlotMode}"),
                _reelEngines.Where((e, i) => i != _regularEngineIndex && i != _animEngineIndex).ToList(), "show", "hide"));
        }

        public override void Switch(int mode)
        {
            _reelEngines[_animEngineIndex].Active = false;
            base.Switch(mode);
        }

        public AbstractIntervalAction GetSwitchAction(int mode)
        {
            return new FuncIntervalAction(() => Switch(mode), true);
        }
    }
}
