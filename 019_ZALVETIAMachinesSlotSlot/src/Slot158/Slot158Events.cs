using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    /// <summary>Machine 158's own events.</summary>
    public static class Slot158Events
    {
        /// <summary>The slot plays on another count of engines (more than one in its free spins).</summary>
        public class EnginesSwitched
        {
            public EnginesSwitched(int engineCount, bool isFreeSpins)
            {
                EngineCount = engineCount;
                IsFreeSpins = isFreeSpins;
            }

            public int EngineCount { get; }

            public bool IsFreeSpins { get; }
        }

        /// <summary>
        /// The spin's progression, as its component sends it: the main progress's step (of twelve, the tooltip's items) and the
        /// checkpoint reached in its loop (the panel's steps).
        /// </summary>
        public class ProgressionUpdate
        {
            public ProgressionUpdate(int currentProgress, int currentProgressLoopStep)
            {
                CurrentProgressLoopStep = currentProgressLoopStep;
                CurrentProgress = currentProgress;
            }

            public int CurrentProgressLoopStep { get; }

            public int CurrentProgress { get; }
        }

        /// <summary>The progress popup is to be shown in its state; its source is completed when the show ends.</summary>
        public class ShowProgressPopup
        {
            public ShowProgressPopup(SceneObject popupObject, string state, TaskCompletionSource<bool> popupShowCompletionSource)
            {
                PopupObject = popupObject;
                State = state;
                PopupShowCompletionSource = popupShowCompletionSource;
            }

            public SceneObject PopupObject { get; }

            public string State { get; }

            public TaskCompletionSource<bool> PopupShowCompletionSource { get; }
        }

        /// <summary>The progress popup's pick starts the bonus game of that id.</summary>
        public class StartBonusGame
        {
            public StartBonusGame(int bonusId)
            {
                BonusId = bonusId;
            }

            public int BonusId { get; }
        }

        /// <summary>The progress popup's pick starts free spins.</summary>
        public class FreeSpinGameStarted
        {
            public FreeSpinGameStarted(GameSelected gameSelected)
            {
                GameSelected = gameSelected;
            }

            public GameSelected GameSelected { get; }
        }
    }
}
