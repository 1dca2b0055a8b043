/*
 * Defines Slot 93 event messages: two empty signal classes, and one carrying a start-game response
 * whose initial reels a listener uses to show the giant icon.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    using ReelsEngine.BaseGame.ReelNetAPI;

    internal class Slot93Events
    {
        public class SandFallShow
        {
        }

        public class GiantIconShow
        {
        }

        public class StartGameResponseReceived
        {
            public StartGameResponseReceived(StartGameResponse response)
            {
                this.Response = response;
            }

            public StartGameResponse Response { get; }
        }
    }
}
