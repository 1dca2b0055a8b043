using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot115
{
    /// <summary>
    /// 115's bush, which its builder puts before the game logic: as the reels stop on a winning
    /// spin, the slot scene's bush plays (the node "bush" and its state "anim" are invented: no file names them).
    /// </summary>
    internal class Slot115BushAnimComponent : SlotComponent, IRunnerComponent
    {
        protected virtual string BushId => "bush";

        protected virtual string AnimationState => "anim";

        private GameComponent _bush;

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _bush = scene.BfSearch<GameComponent>(BushId);
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            if (_bush != null && SpinResult != null && SpinResult.winAmount > 0)
                _bush.PostStateMachineEventAsync(AnimationState);
        }
    }
}
