using System;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Common.Infra
{
    /// <summary>
    /// Whether the slot is in free spins (and whether they came from regular play) or auto spins, told to
    /// the components as it changes. The slot's state listener moves it.
    /// </summary>
    public class SlotStateProvider : ISlotStateProvider
    {
        /// <summary>Any free spins begin.</summary>
        public event Action<SpinResponse> StartGeneralFreeSpins;

        /// <summary>Free spins won in regular play begin.</summary>
        public event Action<SpinResponse> StartFreeSpins;

        /// <summary>Free spins won in regular play are about to end.</summary>
        public event Action<SpinResponse> BeforeStopFreeSpins;

        /// <summary>Free spins won in regular play ended.</summary>
        public event Action<SpinResponse> StopFreeSpins;

        /// <summary>Any free spins ended.</summary>
        public event Action<SpinResponse> StopGeneralFreeSpins;

        public event Action StartAutospins;

        public event Action StopAutospins;

        public bool IsFreespins { get; private set; }

        public bool IsRegularFreespins { get; private set; }

        public bool IsAutospins { get; private set; }

        public void BeginFreeSpins(SpinResponse response, bool isRegular)
        {
            IsFreespins = true;
            IsRegularFreespins = isRegular;
            StartGeneralFreeSpins?.Invoke(response);
            if (isRegular)
            {
                StartFreeSpins?.Invoke(response);
            }
        }

        public void EndFreeSpins(SpinResponse response)
        {
            if (!IsFreespins)
            {
                return;
            }
            var wasRegular = IsRegularFreespins;
            if (wasRegular)
            {
                BeforeStopFreeSpins?.Invoke(response);
            }
            IsFreespins = false;
            IsRegularFreespins = false;
            if (wasRegular)
            {
                StopFreeSpins?.Invoke(response);
            }
            StopGeneralFreeSpins?.Invoke(response);
        }

        public void SetAutospins(bool isAutospins)
        {
            if (IsAutospins == isAutospins)
            {
                return;
            }
            IsAutospins = isAutospins;
            (isAutospins ? StartAutospins : StopAutospins)?.Invoke();
        }
    }
}
