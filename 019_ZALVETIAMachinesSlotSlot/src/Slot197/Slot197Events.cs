/*
 * Defines the message types this slot passes through the event aggregator. Four are empty markers
 * for the mystery minigame starting and ending, the scoops animation finishing and the prize popup
 * closing. Three carry data: a prize index, the replaced icons and an updated spin response.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot197.Scoops;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    internal class Slot197Events
    {
        public class MysteryMiniGameReceived
        {
        }

        public class MysteryMiniGameEnded
        {
        }

        public class ScoopsAnimationFinished
        {
        }

        public class PrizePopupClosed
        {
        }

        public class MysteryMiniGamePrizeShowed
        {
            public int Index { get; }

            public MysteryMiniGamePrizeShowed(int index)
            {
                Index = index;
            }
        }

        public class IconsReplaced
        {
            /// <summary>
            /// The list reference is stored as given, and the icon enumerator keeps this same
            /// reference for its respin start check.
            /// </summary>
            public IList<Slot197FallenIcon> Icons { get; }

            public IconsReplaced(IList<Slot197FallenIcon> icons)
            {
                Icons = icons;
            }
        }

        public class ResponseUpdated
        {
            public SpinResponse Response { get; }

            public ResponseUpdated(SpinResponse response)
            {
                Response = response;
            }
        }
    }
}
