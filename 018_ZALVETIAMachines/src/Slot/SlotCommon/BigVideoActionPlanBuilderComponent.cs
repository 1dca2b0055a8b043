/*
 * Holds what a big-video action plan builder needs from the slot scene. Load stores the load
 * context and scene, and ProcessEnvironment then finds the "big_video_holder" component in that
 * scene. Load must run before ProcessEnvironment, or _slotScene is still null when the lookup
 * runs.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    internal class BigVideoActionPlanBuilderComponent: BaseActionPlanBuilderComponent
    {
        private const string BIG_VIDEO_HOLDER = "big_video_holder";

        protected GameComponent _slotScene;

        protected LoadContext _context;
        protected GameComponent _bigVideoHolder;

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _context = context;
            _slotScene = context.Scene;
        }

        public override void ProcessEnvironment()
        {
            _bigVideoHolder = _slotScene.FindById<GameComponent>(BIG_VIDEO_HOLDER);
        }
    }
}
