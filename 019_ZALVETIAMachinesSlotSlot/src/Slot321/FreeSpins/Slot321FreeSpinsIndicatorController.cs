/*
 * Shows the player's free spins progress as a current spin number and a total in text nodes, and
 * plays the retrigger sound. UpdateIndicators runs on the free-spin-to-make-request event and can
 * also be called directly. Each call reads the current spin response again.
 */
using System;
using Core;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot321.Config;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Events;
using Evtero.Scene.V3;
using Slots.Common.Utils.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.FreeSpins
{
    internal partial class Slot321FreeSpinsIndicatorController : IDisposable
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IGameStateMachine<SpinResponse> _stateMachine;
        private readonly Slot321MainConfig _mainConfig;

        /// <summary>
        /// Each node is resolved on its first Value access, so it need not exist until the
        /// indicator is first updated or the sound is first played.
        /// </summary>
        private readonly Lazy<AbstractNode> _fsIndicatorContainer;
        private readonly Lazy<AbstractTextRendererNode> _fsIndicatorCurrent;
        private readonly Lazy<AbstractTextRendererNode> _fsIndicatorTotal;
        private readonly Lazy<SoundPlayerNode> _fsIndicatorUpdateSound;

        private void OnFreeSpinToMakeRequest(Event obj)
        {
            UpdateIndicators();
        }

        public void UpdateIndicators()
        {
            var total = _responseProvider.Current.TotalFreeSpins;
            var remaining = _responseProvider.Current.FreeSpins.Count;
            
            // The plus one makes the count start at 1. For example, 10 total with 10 remaining
            // shows 1 of 10, and 10 total with 7 remaining shows 4 of 10.
            var current = total - remaining + 1;

            _fsIndicatorCurrent.Value.TextRenderer.Text = current.ToString();
            _fsIndicatorTotal.Value.TextRenderer.Text = total.ToString();
        }

        public void PlayRetriggerSound()
        {
            Utils.PlaySound(_fsIndicatorUpdateSound.Value);
        }
    }
}
