using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot163
{
    /// <summary>Machine 163's own events.</summary>
    public static class Slot163Events
    {
        /// <summary>A key that landed on the reels has flown to the chest.</summary>
        public class KeyLandingEnded
        {
        }

        /// <summary>The request helper has asked the game's state again.</summary>
        public class StartGameReceived
        {
            public StartGameReceived(StartGameResponse startGame)
            {
                StartGame = startGame;
            }

            public StartGameResponse StartGame { get; }
        }

        /// <summary>The book's unlocked page is another than the one the state told before.</summary>
        public class BookPageChanged
        {
            public BookPageChanged(BookPage page)
            {
                Page = page;
            }

            public BookPage Page { get; }
        }

        /// <summary>The monster book's gems held changed.</summary>
        public class GemsCountChanged
        {
            public GemsCountChanged(int count)
            {
                Count = count;
            }

            public int Count { get; }
        }
    }
}
