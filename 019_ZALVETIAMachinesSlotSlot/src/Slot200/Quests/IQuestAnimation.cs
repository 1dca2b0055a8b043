/*
 * Declares Slot200 quest view updates addressed by quest index: prize and quest id setters, reel
 * highlighting, and an awaitable quest win display.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot200.Quests
{
    public interface IQuestAnimation
    {
        void SetQuestPrize(int questIndex, long prize);
        void SetQuest(int questIndex, int newQuestId);
        /// <summary>
        /// Takes a double prize, unlike SetQuestPrize, which takes a long.
        /// </summary>
        void SetMainPrize(int questIndex, double prize);
        void HighlightReel(int reelIndex);
        Task ShowQuestWinAsync(int questIndex, int taskId);
    }
}
