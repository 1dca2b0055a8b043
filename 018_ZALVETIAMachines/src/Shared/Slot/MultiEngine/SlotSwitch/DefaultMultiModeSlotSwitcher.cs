/*
 * For each game mode in its config, builds an activation controller that ties the mode's scene
 * nodes and reel engines to the mode's active and inactive states. Initialize reads both the slot
 * scene and the multi-engine, so both must exist before it runs; MultiModeSwitcherInitComponent
 * calls it from its own Initialize.
 */
using System.Linq;
using ReelsEngine.V2ToV3Migration;
using Evtero.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch
{
    /// <summary>
    /// The slot switcher of the modes its config lists: a mode's scene parts are the slot scene's
    /// nodes "slot_{mode}", its engines the multi-engine's by their indexes.
    /// </summary>
    public class DefaultMultiModeSlotSwitcher : MultiModeSlotSwitcherBase
    {
        private readonly IDefaultSwitcherConfig _config;
        private readonly ISlotSceneProvider _slotSceneProvider;
        private readonly IMultiReelEngine _reelEngines;

        public DefaultMultiModeSlotSwitcher(
            IDefaultSwitcherConfig config,
            ISlotSceneProvider slotSceneProvider,
            IMultiReelEngine reelEngines)
        {
            _config = config;
            _slotSceneProvider = slotSceneProvider;
            _reelEngines = reelEngines;
        }

        public override void Initialize()
        {
            // Clearing first makes a repeated Initialize replace the controllers rather than add a
            // second set beside the first.
            ActivationControllers.Clear();
            foreach (var switcherConfig in _config.SlotSwitchers)
            {
                // Every node with the id "slot_{mode}" is taken, so mode "free" gathers all
                // "slot_free" nodes. Engines are picked by index from the multi-engine, so each
                // configured index must lie within its engines. ToArray fixes that choice at
                // Initialize time.
                ActivationControllers.Add(new SlotActivationController(
                    switcherConfig.GameMode,
                    _slotSceneProvider.SlotScene.FindAllById<GameComponent>($"slot_{switcherConfig.GameMode}"),
                    switcherConfig.EngineIndexes.Select(i => _reelEngines.ReelEngines[i]).ToArray(),
                    switcherConfig.ActiveState,
                    switcherConfig.InactiveState));
            }
        }
    }
}
