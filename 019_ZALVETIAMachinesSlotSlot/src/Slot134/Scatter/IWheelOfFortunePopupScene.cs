/*
 * A disposable wheel-of-fortune popup scene set up from a scene object and total bet, with async
 * steps for showing, the pre-rotation action, rotating, winning and hiding, and a sector change
 * notification.
 */
using System;
using System.Threading.Tasks;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    public interface IWheelOfFortunePopupScene : IDisposable
    {
        SceneObject Wheel { get; }
        void InitializeComponents(SceneObject sceneObject, long totalBet);
        Task ShowAsync();
        void WheelControllerSectorChanged(int sector);
        Task ExecuteActionBeforeRotateAsync();
        Task RotateAsync();
        Task WinAsync();
        Task HideAsync();
    }
}
