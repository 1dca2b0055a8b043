/*
 * Respin win-box contract: asynchronous show, synchronous hide, asynchronous amount adding and a
 * long total.
 */
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails.WinBoxes
{
    public interface ISlot414ReSpinWinBoxProcessor
    {
        Task ShowWinBoxAsync(bool isFreeSpin, Slot367RespinMode reSpinMode, CancellationToken token);
        void Hide();
        /// <summary>
        /// Both amounts default to zero, so a caller can pass only one side; the token comes first
        /// because optional parameters must follow required ones.
        /// </summary>
        Task AddAmountsAsync(CancellationToken token, long leftAmount = 0, long rightAmount = 0);
        long GetTotalWin();
    }
}
