
/*
 * Messages about dance board features, each naming the feature by id. FeatureTriggered and
 * FeatureFinished derive from AwaitEvent and carry a task that senders and listeners can await.
 * FeatureWon and FeatureRestored are plain notices. The feature handler component awaits the
 * trigger's task before it runs, and returns the finish task to its caller.
 */
namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    public class DanceBoardEvents
    {
        public class FeatureWon
        {
            public int FeatureId { get; }

            public FeatureWon(int featureId)
            {
                FeatureId = featureId;
            }
        }

        public class FeatureTriggered : AwaitEvent
        {
            public int FeatureId { get; }

            public FeatureTriggered(int featureId)
            {
                FeatureId = featureId;
            }
        }

        public class FeatureRestored
        {
            public int FeatureId { get; }

            public FeatureRestored(int featureId) { FeatureId = featureId; }
        }

        public class FeatureFinished : AwaitEvent
        {
            public int FeatureId { get; }
            /// <summary>
            /// A double, although FinishFeatureAsync passes in a long amount.
            /// </summary>
            public double WinAmount { get; }

            public FeatureFinished(int featureId, double winAmount)
            {
                FeatureId = featureId;
                WinAmount = winAmount;
            }
        }
    }
}
