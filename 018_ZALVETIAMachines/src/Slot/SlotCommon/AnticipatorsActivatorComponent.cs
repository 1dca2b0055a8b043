using System.Collections.Generic;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The reels' anticipations: for each icon the game config anticipates, the frames "reel_{reel}_anticipation_{n}"
    /// of the slot scene, ticked with the slot and handed to the environment as that icon's anticipator.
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
            var activators = new List<IReelAnimationActivator>(_anticipationIcons.Length);
            for (var anticipation = 0; anticipation < _anticipationIcons.Length; anticipation++)
            {
                var frames = new GameComponent[_slotColumns];
                for (var reel = 0; reel < _slotColumns; reel++)
                {
                    frames[reel] = _slotScene.BfSearch<GameComponent>(string.Format(FramePattern, reel, anticipation));
                    if (frames[reel] != null)
                    {
                        _tickable.AddChild(frames[reel]);
                    }
                }
                activators.Add(new AnticipatorActivator(frames));
            }
            MachineEnvironment.AnticipatorActivator = activators;
        }
    }
}
