/*
 * Plays a per-reel nudge animation by posting a state machine event to the scene object with id
 * "toad", which is looked up once on construction.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot205.Nudging
{
    using ZALVETIA.Machines.Slot.SlotCommon;
    using Evtero.Components;
    using Evtero.Ext;
    using ReelsEngine.V2ToV3Migration;

    internal class Slot205NudgingAnimationController
    {
        private const string NudgingObjectId = "toad";

        private readonly GameComponent _animObject;

        public Slot205NudgingAnimationController(GameComponent scene)
        {
            this._animObject = scene.FindById<GameComponent>(NudgingObjectId);
        }

        public void StartNudgeAnimation(int reel, int direction)
        {
            // Only -1 maps to "up" and every other value maps to "down", so reel 2 with direction
            // -1 posts "tongue_2_up" and reel 2 with direction 1 posts "tongue_2_down".
            var directionKeyword = direction == -1 ? "up" : "down";
            this._animObject.PostStateMachineEvent($"tongue_{reel}_{directionKeyword}");
        }
    }
}
