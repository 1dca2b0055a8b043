/*
 * Declares the Slot200 respin view contract. Buttons, quests, panels and backgrounds switch
 * synchronously. Win popups, show and hide transitions, and count updates return tasks that
 * callers can await.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    public interface IRespinAnimation
    {
        void DisableMonopolyButton();
        void EnableMonopolyButton();
        void DisableQuests();
        void EnableQuests();

        void HideFreeSpinsPanel();
        void ShowFreeSpinsPanel();

        void SetFreeSpinBg();
        void SetRegularSpinBg();

        Task ShowRespinsWinPopupAsync(double winAmount);
        Task ShowRespinsAsync();
        Task HideRespinsAsync();
        /// <summary>
        /// The increasing flag tells the animation which way the count moves, while SetCount sets a
        /// value and returns no task.
        /// </summary>
        Task UpdateCountAsync(int respinsCount, bool increasing);
        void SetCount(int respinsCount);
        void ShowRespinsSlot();
        void ShowMainSlot();
    }
}
