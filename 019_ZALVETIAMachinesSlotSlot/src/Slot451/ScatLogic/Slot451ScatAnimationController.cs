/*
 * Builds lazy lookups for the scatter fly-item scene nodes, one set per scatter colour tag, for
 * single and double reel layouts. Each tag gets a container found by id and one item per reel cell
 * inside it. Nothing is searched in the scene until an animation first resolves a node. The Get
 * methods return actions that post a state-machine event to one item and run it in parallel with a
 * FlyDelay wait, mapping the scatter icon id to its tag through BowlsTagByIconId.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Shared.Slot.Config;
using Evtero.Actions.Interval;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Actions;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic
{
    public class Slot451ScatAnimationController
    {
        private readonly Slot451ScatterConfig _configs;
        /// <summary>
        /// Keyed by colour tag, then by cell position; each item resolves through the holder
        /// dictionary using the tag's icon id.
        /// </summary>
        private readonly IDictionary<string, Dictionary<int, Lazy<ControlNode>>> _flyItemsByColor
            = new Dictionary<string, Dictionary<int, Lazy<ControlNode>>>();

        /// <summary>
        /// Keyed by scatter icon id rather than by tag. If two tags share an icon id, the later
        /// holder replaces the earlier one, and both tags' items then resolve inside it.
        /// </summary>
        private readonly Dictionary<int, Lazy<ContainerNode>> _flyHolderByColor
            = new Dictionary<int, Lazy<ContainerNode>>();

        /// <summary>
        /// Same layout as the single dictionaries but with twice as many positions per tag.
        /// </summary>
        private readonly IDictionary<string, Dictionary<int, Lazy<ControlNode>>> _flyItemsByColorDouble
            = new Dictionary<string, Dictionary<int, Lazy<ControlNode>>>();

        private readonly Dictionary<int, Lazy<ContainerNode>> _flyHolderByColorDouble
            = new Dictionary<int, Lazy<ContainerNode>>();

        public Slot451ScatAnimationController(ISlotSceneProvider slotSceneProvider, DefaultParamsConfig paramsConfig,
            Slot451ScatterConfig configs)
        {
            _configs = configs;
            IDictionary<string, int> iconIdByTag = configs.ScatIconsByColor;
            InitializeSingleFlyItems(slotSceneProvider, paramsConfig, iconIdByTag);
            InitializeDoubleFlyItems(slotSceneProvider, paramsConfig, iconIdByTag);
        }

        private void InitializeSingleFlyItems(ISlotSceneProvider slotSceneProvider, DefaultParamsConfig paramsConfig,
            IDictionary<string, int> iconIdByTag)
        {
            foreach (var scatTag in iconIdByTag.Keys)
            {
                var dict = new Dictionary<int, Lazy<ControlNode>>();
                var iconId = iconIdByTag[scatTag];
                _flyItemsByColor[scatTag] = dict;
                // The tag and loop index are copied into locals so each lambda captures its own
                // value for its later deferred lookup.
                string scatTagCopy = scatTag;
                // The container is looked up as "travel_scat_" plus the tag, only on first access
                // of Value.
                _flyHolderByColor[iconId] = new Lazy<ContainerNode>(() =>
                    slotSceneProvider.SlotScene.FindById<ContainerNode>($"travel_scat_{scatTagCopy}"));

                // One item per cell. Example: 5 reels and 3 lines give positions 0 to 14, looked
                // up as item_0 to item_14.
                for (int i = 0; i < (paramsConfig.ReelCount * paramsConfig.LineCount); i++)
                {
                    var index = i;
                    // The holder is fetched from the dictionary when the item is first resolved,
                    // not when this lambda is created.
                    dict[i] = new Lazy<ControlNode>(() =>
                        _flyHolderByColor[iconId].Value.FindById<ControlNode>($"item_{index}"));
                }
            }
        }

        private void InitializeDoubleFlyItems(ISlotSceneProvider slotSceneProvider, DefaultParamsConfig paramsConfig,
            IDictionary<string, int> iconIdByTag)
        {
            foreach (var scatTag in iconIdByTag.Keys)
            {
                var dict = new Dictionary<int, Lazy<ControlNode>>();
                var iconId = iconIdByTag[scatTag];
                _flyItemsByColorDouble[scatTag] = dict;
                string scatTagCopy = scatTag;

                _flyHolderByColorDouble[iconId] = new Lazy<ContainerNode>(() =>
                    slotSceneProvider.SlotScene.FindById<ContainerNode>($"travel_scat_{scatTagCopy}_double"));

                // The double layout covers two full grids. Example: 5 reels and 3 lines give
                // positions 0 to 29.
                for (int i = 0; i < (2 * paramsConfig.ReelCount * paramsConfig.LineCount); i++)
                {
                    var index = i;
                    dict[i] = new Lazy<ControlNode>(() =>
                        _flyHolderByColorDouble[iconId].Value.FindById<ControlNode>($"item_{index}"));
                }
            }
        }

        public AbstractIntervalAction GetDoubleFlyAnimation(int scatIconId, int position)
        {
            // The tag and position lookups run inside the lambda, so an unknown icon id, tag or
            // position fails only when the action runs, not when it is built.
            FuncIntervalAction funcAction = new FuncIntervalAction(() =>
                    _flyItemsByColorDouble[_configs.BowlsTagByIconId[scatIconId]][position].Value.PostStateMachineEvent("anim"),
                true);
            return new ParallelInterval(funcAction, new DelayAction(_configs.FlyDelay));
        }

        public AbstractIntervalAction GetDoubleFlyAnimationWithMultiplier(int scatIconId, int position)
        {
            // Only BlueScatWithMultId gets "anim_mult"; the choice is made when the action is
            // built, and every other id uses "anim".
            var stateName = scatIconId == _configs.BlueScatWithMultId ? "anim_mult" : "anim";
            FuncIntervalAction funcAction = new FuncIntervalAction(() =>
                    _flyItemsByColorDouble[_configs.BowlsTagByIconId[scatIconId]][position].Value.PostStateMachineEvent(stateName),
                true);
            return new ParallelInterval(funcAction, new DelayAction(_configs.FlyDelay));
        }
        
        public AbstractIntervalAction GetSingleFlyAnimation(int scatIconId, int position)
        {
            FuncIntervalAction funcAction = new FuncIntervalAction(() =>
                    _flyItemsByColor[_configs.BowlsTagByIconId[scatIconId]][position].Value.PostStateMachineEvent("anim"),
                true);
            return new ParallelInterval(funcAction, new DelayAction(_configs.FlyDelay));
        }

        public AbstractIntervalAction GetSingleFlyAnimationWithMultiplier(int scatIconId, int position)
        {
            var stateName = scatIconId == _configs.BlueScatWithMultId ? "anim_mult" : "anim";
            FuncIntervalAction funcAction = new FuncIntervalAction(() =>
                    _flyItemsByColor[_configs.BowlsTagByIconId[scatIconId]][position].Value.PostStateMachineEvent(stateName),
                true);
            return new ParallelInterval(funcAction, new DelayAction(_configs.FlyDelay));
        }
    }
}
