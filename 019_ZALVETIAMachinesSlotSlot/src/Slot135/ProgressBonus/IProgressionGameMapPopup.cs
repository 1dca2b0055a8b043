/*
 * A progression map popup with a settable Finished callback taking a GameSelected; Dispose is
 * declared directly rather than through IDisposable, so a using statement cannot take this type.
 */
using System;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot135.ProgressBonus
{
    internal interface IProgressionGameMapPopup
    {
        Action<GameSelected> Finished { get; set; }

        GameComponent RootComponent { get; }

        bool IsShowFromCenter { get; }

        void Dispose();
    }
}
