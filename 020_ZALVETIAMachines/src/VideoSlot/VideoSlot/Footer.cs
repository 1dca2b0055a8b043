using System;
using Evtero.Events;
using Evtero.Ext.Utils;
using Slots.Common;
using Slots.Common.SlotUi.Footer.Landscape;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    /// <summary>
    /// The video slot's footer over the landscape footer's scene: it shows the bet, the win and the free spins as the
    /// slots' footer does, and hands the player's clicks to the plug-in as its events (the plug-in decides, by its spin
    /// button's state, whether a spin click spins or stops).
    /// </summary>
    public class Footer : SpinStopFooter, IDisposable
    {
        public event Action SpinPressed;
        public event Action SpinMaxLinesPressed;
        public event Action LongSpinPressed;
        public event Action LinesIncreasePressed;
        public event Action LinesDecreasePressed;
        public event Action LinesIncreaseMaxPressed;
        public event Action LinesDecreaseMaxPressed;
        public event Action BetIncreasePressed;
        public event Action BetDecreasePressed;
        public event Action BetIncreaseMaxPressed;
        public event Action BetDecreaseMaxPressed;
        public event Action PaytablePressed;
        public event Action<int> UpgradeButtonPressed;

        public Footer(FooterUiControl slotFooter)
            : base(false, null)
        {
            PostConstruction(slotFooter);
            if (slotFooter.PaytableButton != null)
            {
                slotFooter.PaytableButton.Clicked += () => PaytablePressed?.Invoke();
            }
            // A held spin button (the engine's long touch on it) is a long spin press, which opens the auto spins' panel; its
            // touch is cancelled then, so its release starts no spin.
            if (slotFooter.SpinButton != null)
            {
                slotFooter.SpinButton.TouchEvent += (button, e) => e.FilterEvent<LongTouchEvent>(() =>
                {
                    LongSpinPressed?.Invoke();
                    button.SendEvent(new CancelTouchEvent(e.Touch));
                });
            }
        }

        public new FooterUiControl SlotFooter => (FooterUiControl)base.SlotFooter;

        /// <summary>Which spin buttons the footer offers (auto spins or not, running or waiting).</summary>
        public SpinButtons.SpinButtonStateIds SpinButtonStates { get; set; }

        /// <summary>The auto spins left, as the footer was last told.</summary>
        public long AutoSpinCount { get; private set; }

        public SlotsGame Game { get; private set; }

        public void Initialize(SlotsGame game)
        {
            Game = game;
        }

        /// <summary>The footer is shown idle: no win, the spin button ready.</summary>
        public void Load()
        {
            ResetWin();
            ToIdleSpin();
        }

        /// <summary>The footer leaves its slot: the win it showed goes.</summary>
        public void Unload()
        {
            ResetWin();
        }

        /// <summary>The player's coins, as the footer was last told (a footer with a balance shows them).</summary>
        public long Balance { get; private set; }

        public virtual void SetBalance(long balance)
        {
            Balance = balance;
        }

        public void ShowSpin()
        {
            ShowSpin(true);
        }

        /// <summary>
        /// The controls enabled or disabled, the spin button's with them: the plug-in enables them as it comes to idle, where the
        /// spin button shows again (the stop showed it hidden), and disables them as a spin starts or a popup opens.
        /// </summary>
        public override void EnableControls(bool enabled)
        {
            base.EnableControls(enabled);
            if (enabled)
            {
                ShowSpin(true);
            }
            else if (SlotFooter.SpinButton != null)
            {
                SlotFooter.SpinButton.Disabled = true;
            }
        }

        /// <summary>The stop button, enabled or not; with a scatter or bonus coming, the info text says so.</summary>
        public void ShowStop(bool enabled, bool scatterBonusLabel)
        {
            ShowStop(enabled);
            if (SlotFooter.InfoText != null)
            {
                SlotFooter.InfoText.Visible = scatterBonusLabel;
            }
        }

        public void SetFreeSpinsCounter(string freeSpins)
        {
            if (SlotFooter.FreeSpinsText != null)
            {
                SlotFooter.FreeSpinsText.TextRenderer.Text = freeSpins;
            }
        }

        public void SetAutoSpinCount(long count)
        {
            AutoSpinCount = count;
        }

        public void SetScatterBorderMode(bool enabled)
        {
            SetVisible(SlotFooter.BorderIndicator, enabled);
        }

        public void SetUpgradeButtonVisibility(bool visible)
        {
            SetVisible(SlotFooter.UpgradeButton, visible);
        }

        public void ShowChestButtonTooltip()
        {
            SetVisible(SlotFooter.UpgradeBtnInfoTooltipHolder, true);
        }

        public void HideChestButtonTooltip()
        {
            SetVisible(SlotFooter.UpgradeBtnInfoTooltipHolder, false);
        }

        protected override void OnSpinClicked()
        {
            SpinPressed?.Invoke();
        }

        protected override void OnStopClicked()
        {
            SpinPressed?.Invoke();
        }

        protected override void OnIncreaseClicked()
        {
            BetIncreasePressed?.Invoke();
        }

        protected override void OnDecreaseClicked()
        {
            BetDecreasePressed?.Invoke();
        }

        protected override void OnBetIncreaseMaxPressed()
        {
            BetIncreaseMaxPressed?.Invoke();
        }

        protected override void OnBetDecreasedMaxPressed()
        {
            BetDecreaseMaxPressed?.Invoke();
        }

        protected override void OnMaxLinesClicked()
        {
            SpinMaxLinesPressed?.Invoke();
        }

        protected override void OnUpgradeButtonClicked()
        {
            UpgradeButtonPressed?.Invoke(0);
        }

        public void Dispose()
        {
            SpinPressed = SpinMaxLinesPressed = LongSpinPressed = PaytablePressed = null;
            LinesIncreasePressed = LinesDecreasePressed = LinesIncreaseMaxPressed = LinesDecreaseMaxPressed = null;
            BetIncreasePressed = BetDecreasePressed = BetIncreaseMaxPressed = BetDecreaseMaxPressed = null;
            UpgradeButtonPressed = null;
        }

        private static void SetVisible(Evtero.Scene.V3.AbstractNode node, bool visible)
        {
            if (node != null)
            {
                node.Visible = visible;
            }
        }
    }
}
