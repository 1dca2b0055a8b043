using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The reels' anticipations: for each icon the game config anticipates, the frames "reel_{reel}_anticipation_{n}"
    /// of the slot scene, ticked with the slot and handed to the environment as that icon's anticipator. A multi-engine
    /// slot's stops take theirs by the engine (its frames numbered by the engine, invented), while the reels engine's
    /// plans take the slot's engine's by the icon. Each is a composite, to which a machine's component adds its own
    /// (94's and 122's anticipating icons).
    /// </summary>
    public class AnticipatorsActivatorComponent : EnvironmentComponent
    {
        public const string FramePattern = "reel_{0}_anticipation_{1}";

        protected GameComponent _slotScene;
        protected TickableObject _tickable;
        protected int[] _anticipationIcons;
        protected int _slotColumns;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _tickable = context.Tickable;
            _slotColumns = context.SlotParams.SlotColumns;
            _anticipationIcons = context.ReelsGame?.GameConfig?.AnticipationConfig?.AnticipationIcons ?? new int[0];
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _slotScene = scene;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            // (A multi-engine slot's: as many as its engines or its anticipated icons, the more, over its widest reels.)
            var engines = (MachineEnvironment as MultiEngineMachineEnvironment)?.MultiSlotParams.Params ?? new List<IGraphicsSlotParams>();
            var count = Math.Max(engines.Count, _anticipationIcons.Length);
            var activators = new List<IReelAnimationActivator>(count);
            for (var anticipation = 0; anticipation < count; anticipation++)
            {
                var frames = new GameComponent[engines.Select(engine => engine.SlotColumns).Append(_slotColumns).Max()];
                for (var reel = 0; reel < frames.Length; reel++)
                {
                    frames[reel] = _slotScene.BfSearch<GameComponent>(string.Format(FramePattern, reel, anticipation));
                    if (frames[reel] != null)
                    {
                        _tickable.AddChild(frames[reel]);
                    }
                }
                activators.Add(new CompositeReelAnimationActivator(new AnticipatorActivator(frames)));
            }
            MachineEnvironment.AnticipatorActivator = activators;
        }
    }
}
