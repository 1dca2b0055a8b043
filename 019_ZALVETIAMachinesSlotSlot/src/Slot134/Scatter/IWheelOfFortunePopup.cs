using System;
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    /// <summary>
    /// A wheel of fortune bonus's popup: loaded for the bet, shown, its wheel set turning and stopped on the server's
    /// answer.
    /// </summary>
    public interface IWheelOfFortunePopup : IDisposable
    {
        Task LoadAsync(long totalBet);

        Task ShowAsync(Action<SlotEvents.ShowNormalEvent> beforeShow);

        Task<int> StartRotateAsync();

        Task StopRotateAsync(ScatterResponse response);
    }
}
