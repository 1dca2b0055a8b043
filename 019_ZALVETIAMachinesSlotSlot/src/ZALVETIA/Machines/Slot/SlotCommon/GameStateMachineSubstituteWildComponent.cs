using ZALVETIA.Machines.Slot.ReelEngineExtentions;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The substitute wild of a machine that runs the game state machine: once the reels stop, each cell that
    /// shows the wild icon gets the wild drawn over it as a substitute, its animation playing (the stopped entity
    /// hidden beneath); the substitutions go when the state machine makes its next request.
    /// </summary>
    public class GameStateMachineSubstituteWildComponent : SubstituteWildComponent
    {
        private readonly int _wildIconId;

        public GameStateMachineSubstituteWildComponent(int wildIconId)
        {
            _wildIconId = wildIconId;
        }

        public override void Subscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Stop.Entering += SubstituteWilds;
                GameStateMachine.MakeRequest.Entering += RemoveSubstitutes;
            }
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Stop.Entering -= SubstituteWilds;
                GameStateMachine.MakeRequest.Entering -= RemoveSubstitutes;
            }
        }

        private void SubstituteWilds()
        {
            var viewReels = GameStateMachine.Stop.CurrentResponse?.ViewReels;
            var reelEngine = _reelsGame?.ReelEngine;
            if (viewReels == null || reelEngine == null)
            {
                return;
            }
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                for (var line = 0; line < viewReels[reel].Count; line++)
                {
                    if (viewReels[reel][line] != _wildIconId)
                    {
                        continue;
                    }
                    var stopped = reelEngine.GetStopedEntity(reel, line);
                    if (stopped != null && reelEngine.SubstituteEntity(reel, line, _wildIconId, _wildIconId, true) != null)
                    {
                        reelEngine.SetVisible(stopped, false);
                    }
                }
            }
        }
    }
}
