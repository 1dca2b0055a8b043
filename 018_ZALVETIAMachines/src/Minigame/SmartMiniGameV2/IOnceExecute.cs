/*
 * A one-shot step that Start runs and Done reports finished.
 */
using System;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public interface IOnceExecute : IDisposable
    {
        event EventHandler Done;

        bool IsInitial { get; }
        void Start();
    }
}
