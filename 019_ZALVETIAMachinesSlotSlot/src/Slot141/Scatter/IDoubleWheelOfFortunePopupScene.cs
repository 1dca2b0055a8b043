/*
 * Extends the wheel-of-fortune popup scene with a second wheel scene object and an async step run
 * after the first wheel stops, given an int choice.
 */
using ZALVETIA.Machines.Slot.Slot.Slot134.Scatter;
using Evtero.Scene.V2;
using System;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot141.Scatter
{
    public interface IDoubleWheelOfFortunePopupScene : IWheelOfFortunePopupScene, IDisposable
    {
        SceneObject SecondWheel { get; }

        Task ExecuteActionAfterFirstWheelStopAsync(int choose);
    }
}
