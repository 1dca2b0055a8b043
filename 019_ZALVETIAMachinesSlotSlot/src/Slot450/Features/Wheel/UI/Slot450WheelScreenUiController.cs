/*
 * Thin layer over Slot450WheelScreenUiControl that passes wheel, spin button and prize calls
 * straight through and turns spin button clicks into the OnWheelStarted callback. The click
 * subscription is made in InitializeWheelUi and removed in Dispose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.UI
{
    public class Slot450WheelScreenUiController : IDisposable
    {
        private readonly Slot450WheelScreenUiControl _uiControl;
        
        /// <summary>
        /// A public delegate field, so assigning it replaces any earlier handler; it is invoked
        /// only when set, on each spin button click after InitializeWheelUi.
        /// </summary>
        public Action OnWheelStarted;

        public Slot450WheelScreenUiController(Slot450WheelScreenUiControl uiControl)
        {
            _uiControl = uiControl;
        }

        public void InitializeWheelUi()
        {
            // Each call adds another subscription, so calling it twice fires OnWheelStarted twice
            // per click, and one Dispose removes only one of them.
            _uiControl.SpinButtonClicked += OnSpinButtonClicked;
        }
        
        private void OnSpinButtonClicked()
        {
            OnWheelStarted?.Invoke();
        }
        
        public void EnableSpinButton(bool isEnable)
        {
            _uiControl.ActivateSpinButton(isEnable);
        }

        public Task ShowWheelAsync(bool isSuperWheel, CancellationToken token)
        {
            return _uiControl.ShowAsync(isSuperWheel, token);
        }

        public Task HideWheelAsync(bool isSuperWheel, CancellationToken token)
        {
            return _uiControl.HideAsync(isSuperWheel, token);
        }

        public void IdleWheel(bool isSuperWheel)
        {
            _uiControl.Idle(isSuperWheel);
        }

        public Task SpinWheelAsync(bool isSuperWheel, CancellationToken token)
        {
            return _uiControl.SpinWheelAsync(isSuperWheel, token);
        }

        public void InitializeFakeReels(bool isSuperWheel, Slot450WheelModel wheelData, bool isFirstSpin)
        {
            _uiControl.SetWheelFakeReelPrizes(isSuperWheel, wheelData, isFirstSpin);
        }

        public void SetWheelWonPrize(bool isSuperWheel, Slot450PlayedWheelModel wheelData)
        {
            _uiControl.SetWheelWonPrize(isSuperWheel, wheelData);
        }

        public void ResetFakeReels(bool isSuperWheel, Slot450PlayedWheelModel wheelData)
        {
            _uiControl.ResetWheelPrizes(isSuperWheel, wheelData);
        }

        /// <summary>
        /// Unsubscribing resolves the spin button from the scene if it was never looked up before.
        /// </summary>
        public void Dispose()
        {
            if (_uiControl != null)
            {
                _uiControl.SpinButtonClicked -= OnSpinButtonClicked;
            }
        }
    }
}
