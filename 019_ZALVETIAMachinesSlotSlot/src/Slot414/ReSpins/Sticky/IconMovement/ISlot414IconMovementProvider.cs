/*
 * Supplies the reel-area icon movement controller for Slot414.
 */
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky.IconMovement
{
    public interface ISlot414IconMovementProvider
    {
        ISlot414ReelAreaIconMovementController GetIconMovementController();
    }

    /// <summary>
    /// Adds a settable extended-grid flag to the shared movement contract, and inherits
    /// IDisposable, so an instance can sit in a using block.
    /// </summary>
    public interface ISlot414ReelAreaIconMovementController : IIconMovementController, IDisposable
    {
        bool IsExtendedGridMode { get; set; }
    }
}
