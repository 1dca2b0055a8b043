using System;

namespace ZALVETIA.Machines.Shared.SlotGame.Loading
{
    /// <summary>
    /// Describes component which allows to show and hide loading.
    /// </summary>
    public interface ISlotLoading
    {
        /// <summary>
        /// Action that fires upon progress changing.
        /// Parameter is progress itself in [0; 1].
        /// </summary>
        event Action<float> ProgressChanged;
    }
}
