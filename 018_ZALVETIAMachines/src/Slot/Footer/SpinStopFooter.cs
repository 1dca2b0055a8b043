using System;
using System.Collections.Generic;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.V3;
using Evtero.Utils;
using Slots.Common;
using Slots.Common.SlotUi.Footer;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.Factory;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// The footer's model over its scene: it shows the bet, the total bet, the win and the free spins left, switches
    /// the spin button between spin and stop as a spin runs, and turns the player's clicks into the footer's messages
    /// (spin, stop, max lines, upgrade, and the bet's increase, decrease, highest and lowest).
    /// </summary>
    public class SpinStopFooter : IPostConstructable<ISlotFooter>, ISpinStopFooter
    {
        protected readonly IEventAggregator _eventAggregator;

        /// <summary>A footer's own controls, enabled and disabled with the bet buttons.</summary>
        protected readonly List<WidgetNode> _controls = new List<WidgetNode>();
        private readonly Func<bool> _isAutoSpinEnabled;

        /// <summary>Whether a spin runs (from its start until the footer is idle again).</summary>
        protected bool _isSpin;
        /// <summary>The win's animations may be skipped: a press on the stop button skips them.</summary>
        protected bool _isSkip;

        public SpinStopFooter(bool autoSpinEnabled, IEventAggregator eventAggregator)
            : this(() => autoSpinEnabled, eventAggregator)
        {
        }

        /// <summary>The auto-spin state is read on each use, so a footer follows it while the slot runs.</summary>
        public SpinStopFooter(Func<bool> isAutoSpinEnabled, IEventAggregator eventAggregator)
        {
            _isAutoSpinEnabled = isAutoSpinEnabled;
            _eventAggregator = eventAggregator;
        }

        public ISlotFooter SlotFooter { get; private set; }

        public bool IsAutoSpinEnabled => _isAutoSpinEnabled();

        public long Bet { get; private set; }

        public long TotalBet { get; private set; }

        public int LinesCount { get; private set; }

        /// <summary>The win shown now.</summary>
        public long WinAmount { get; private set; }

        public bool IsFreeSpins { get; private set; }

        public bool IsReSpins { get; private set; }

        public bool IsAutoSpins { get; private set; }

        public bool IsScatter { get; private set; }

        public bool IsDisposed { get; private set; }

        /// <summary>Raised when the bet buttons are enabled or disabled.</summary>
        public event Action<bool> OnBigButtonsEnableChanged;

        public virtual void PostConstruction(ISlotFooter scene)
        {
            SlotFooter = scene;
            Subscribe(scene.SpinButton, OnSpinClicked);
            Subscribe(scene.StopButton, OnStopClicked);
            Subscribe(scene.IncreaseButton, OnIncreaseClicked);
            Subscribe(scene.DecreaseButton, OnDecreaseClicked);
            Subscribe(scene.MaxLinesButton, OnMaxLinesClicked);
            Subscribe(scene.UpgradeButton, OnUpgradeButtonClicked);
            ToIdleSpin();
        }

        private static void Subscribe(Evtero.Scene.V3.Widgets.ButtonNode button, Action onClick)
        {
            if (button != null)
            {
                button.Clicked += onClick;
            }
        }

        /// <summary>The footer's component unloads it.</summary>
        public void Dispose() => IsDisposed = true;

        public virtual void SetBet(long bet)
        {
            Bet = bet;
        }

        public virtual void SetTotalBet(long totalBet)
        {
            TotalBet = totalBet;
            SetText(SlotFooter?.TotalBetText, totalBet);
        }

        public virtual void SetLinesCount(int linesCount)
        {
            LinesCount = linesCount;
        }

        /// <summary>Shows a spin's win (and is told the free spins' total so far).</summary>
        public virtual void SetWin(long win, double freeSpinsWin = 0)
        {
            WinAmount = win;
            SetText(SlotFooter?.WinText, win);
        }

        public virtual void ResetWin()
        {
            WinAmount = 0;
            SetText(SlotFooter?.WinText, 0);
        }

        public virtual void SetFreeSpinMode(bool isFreeSpins)
        {
            IsFreeSpins = isFreeSpins;
            UpdateControls();
        }

        public virtual void SetReSpinMode(bool isReSpins)
        {
            IsReSpins = isReSpins;
            UpdateControls();
        }

        /// <summary>A scatter's feature plays: the controls are off while it does, as in the other modes.</summary>
        public virtual void SetScatterMode(bool isScatter)
        {
            IsScatter = isScatter;
            UpdateControls();
        }

        public virtual void SetAutoSpinMode(bool isAutoSpins)
        {
            IsAutoSpins = isAutoSpins;
            UpdateControls();
        }

        /// <summary>
        /// Shows or hides the footer's pays-both-ways mark (its border indicator), as machine 67 does between spins;
        /// a spin hides it at once (<paramref name="immediately"/>), which a V3 footer does either way.
        /// </summary>
        public virtual void SetPaysBothWaysEnable(bool enabled, bool immediately = false)
        {
            if (SlotFooter?.BorderIndicator != null)
            {
                SlotFooter.BorderIndicator.Visible = enabled;
            }
        }

        /// <summary>The reels accelerate: the pays-both-ways mark is hidden at once, as a spin hides it.</summary>
        public virtual void OnReelsAccelerate()
        {
            SetPaysBothWaysEnable(false, true);
        }

        public virtual void SetFreeSpinsCounter(int freeSpinsLeft)
        {
            SetText(SlotFooter?.FreeSpinsText, freeSpinsLeft);
        }

        /// <summary>The footer's one free spins' text shows the spins left.</summary>
        public virtual void SetFreeSpinsCounter(int freeSpinsLeft, int totalFreeSpins, int multiplier) => SetFreeSpinsCounter(freeSpinsLeft);

        /// <summary>No spin runs: the spin button is shown and enabled.</summary>
        public virtual void ToIdleSpin()
        {
            _isSkip = false;
            _isSpin = false;
            ShowSpin(true);
            UpdateControls();
        }

        /// <summary>A spin starts: the spin button is shown but disabled until the reels can be stopped.</summary>
        public virtual void ToBusySpin()
        {
            _isSkip = false;
            _isSpin = true;
            ShowSpin(false);
            EnableControls(false);
        }

        /// <summary>The reels spin and may be stopped: the stop button is shown and enabled.</summary>
        public virtual void ToBusyStop()
        {
            _isSkip = false;
            _isSpin = true;
            ShowStop(true);
            EnableControls(false);
        }

        /// <summary>
        /// The win's animations may be skipped (94's respins): the stop button is shown and enabled, and a press on it
        /// then tells the slot's parts to end them (SkipEvents.Triggered) in place of a stop.
        /// </summary>
        public virtual void ToSkip()
        {
            _isSkip = true;
            ShowStop(true);
        }

        /// <summary>The reels are stopping: the stop button is shown but disabled.</summary>
        public virtual void ToIdleStop()
        {
            ShowStop(false);
            EnableControls(false);
        }

        public void ShowSpin(bool enabled)
        {
            SetButton(SlotFooter?.StopButton, false, false);
            SetButton(SlotFooter?.SpinButton, true, enabled);
        }

        public void ShowStop(bool enabled)
        {
            SetButton(SlotFooter?.SpinButton, false, false);
            SetButton(SlotFooter?.StopButton, true, enabled);
        }

        /// <summary>Enables or disables the bet buttons (never while free spins, re-spins or auto spins run).</summary>
        public virtual void EnableControls(bool enabled)
        {
            SetButton(SlotFooter?.IncreaseButton, true, enabled);
            SetButton(SlotFooter?.DecreaseButton, true, enabled);
            SetButton(SlotFooter?.MaxLinesButton, true, enabled);
            foreach (var control in _controls)
            {
                control.Disabled = !enabled;
            }
            OnBigButtonsEnableChanged?.Invoke(enabled);
        }

        private void UpdateControls()
        {
            EnableControls(!_isSpin && !IsFreeSpins && !IsReSpins && !IsAutoSpins && !IsScatter);
        }

        protected virtual void OnSpinClicked()
        {
            if (!_isSpin)
            {
                _eventAggregator.SendMessage(new SpinPressed());
            }
        }

        protected virtual void OnStopClicked()
        {
            if (_isSkip)
            {
                _isSkip = false;
                _eventAggregator.SendMessage(new ZALVETIA.Machines.Slot.Events.SkipEvents.Triggered());
                return;
            }
            // Each press is sent as its own type, as its listeners hear it.
            if (IsAutoSpins)
            {
                _eventAggregator.SendMessage(new StopAutoSpinPressed());
            }
            else
            {
                _eventAggregator.SendMessage(new StopPressed());
            }
        }

        protected virtual void OnIncreaseClicked()
        {
            _eventAggregator.SendMessage(new BetIncreasePressed());
        }

        protected virtual void OnDecreaseClicked()
        {
            _eventAggregator.SendMessage(new BetDecreasePressed());
        }

        protected virtual void OnBetIncreaseMaxPressed()
        {
            _eventAggregator.SendMessage(new BetIncreaseMaxPressed());
        }

        protected virtual void OnBetDecreasedMaxPressed()
        {
            _eventAggregator.SendMessage(new BetDecreaseMaxPressed());
        }

        protected virtual void OnMaxLinesClicked()
        {
            _eventAggregator.SendMessage(new MaxLinesPressed());
        }

        protected virtual void OnUpgradeButtonClicked()
        {
            _eventAggregator.SendMessage(new UpgradeButtonPressed());
        }

        protected static void SetText(BitmapTextNode text, long value)
        {
            if (text != null)
            {
                text.TextRenderer.Text = value.ToCommaSeparatedString();
            }
        }

        private static void SetButton(Evtero.Scene.V3.Widgets.ButtonNode button, bool visible, bool enabled)
        {
            if (button != null)
            {
                button.Visible = visible;
                button.Disabled = !enabled;
            }
        }
    }
}
