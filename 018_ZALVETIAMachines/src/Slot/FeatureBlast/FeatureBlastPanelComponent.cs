/*
 * Runs the feature blast panel of a slot. It reads the per-line bet the blast needs from the
 * start-game response, places the panel in the scene and keeps the panel's look in step with the
 * current bet. Initialize loads the panel and hooks its logo, button and start-action events.
 * Subscribe attaches to the state machine's InitGame entry and to the footer's big-button enable
 * flag. On the first InitGame the start animation either plays, with the tooltip shown when it
 * ends, or is skipped and the state applied at once. After that, bet changes go through
 * StateSwitch and clicks through SetBet, while FeatureBlastTooltip shows the tooltip and hides it
 * on a later touch release.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.FeatureBlastEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.FreeSpins;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Utils;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.FeatureBlast
{
    internal class FeatureBlastPanelComponent : ListenerSlotComponent, IListener<BetChanged>
    {
        /// <summary>
        /// Scene node id that AddFeatureBlastToHolder looks up to host the panel.
        /// </summary>
        private const string FeatureBoostHolder = "featureBlastHolder";


        /// <summary>
        /// Used by IsActiveStartAnimation to decide whether the start animation plays on the first
        /// InitGame.
        /// </summary>
        private readonly FreeSpinsActivityEngineDetector _detector = new FreeSpinsActivityEngineDetector();
        /// <summary>
        /// Set when a MakeRequest state is entered while the start animation runs. It stops the
        /// tooltip from showing when that animation ends.
        /// </summary>
        private bool _isLockTooltipOnStart;

        /// <summary>
        /// Per-line bet the blast needs, converted from the second denomination feature in
        /// ProcessServerResponse.
        /// </summary>
        private long _betForBlastValue;
        /// <summary>
        /// Mirrors the footer's big-button flag. While it is false, logo and button clicks are
        /// ignored.
        /// </summary>
        private bool _isBlastButtonEnable = true;
        private IFeatureBlastItem _featureBlast;
        private FeatureBlastTooltip _tooltip;
        /// <summary>
        /// Makes InitGameParamedEntering act only on the first InitGame entry.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// True while the bet reaches the blast value. It starts true, so a first StateSwitch with
        /// a high enough bet leaves the container as it is.
        /// </summary>
        private bool _isBlastActive = true;

        /// <summary>
        /// Coins are compared with the blast bet times the line count. For example, a blast value
        /// of 100 on 20 lines needs at least 2000 coins.
        /// </summary>
        private bool IsPlayerCoinsEnoughForBoost => MachineEnvironment.GameSession.CurrentCoins >= _betForBlastValue * MachineEnvironment.BetManager.LinesCount;
        /// <summary>
        /// A feature value equal to the blast value counts as enough.
        /// </summary>
        private bool IsBetEnoughForBlast => MachineEnvironment.BetManager.FeatureValue >= _betForBlastValue;

        public override void Initialize()
        {
            base.Initialize();

            // Runs before the panel exists, so the StateChanged it sends reflects only the bet.
            ProcessServerResponse();

            _featureBlast = GetFeatureBlast();
            _featureBlast.Load();
            _featureBlast.LogoClicked += OnLogoClickedAsync;
            _featureBlast.ButtonClicked += SetBet;
            _featureBlast.StartActionDone += FeatureBlastStartActionDone;
            // The panel object itself is passed to FeatureBlastTooltip as its tooltip item.
            _tooltip = new FeatureBlastTooltip(_featureBlast, MachineEnvironment);
            AddFeatureBlastToHolder();
        }

        protected virtual IFeatureBlastItem GetFeatureBlast()
        {
            return MachineEnvironment.UiFactory.CreateAndInitialize<FeatureBlastUiControl>();
        }


        public override void Deinitialize()
        {
            _featureBlast.LogoClicked -= OnLogoClickedAsync;
            _featureBlast.ButtonClicked -= SetBet;
            _tooltip.Deinitialize();
            base.Deinitialize();
        }

        private void ProcessServerResponse()
        {
            var features = MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse.GetDenominationFeature();
            // At least two denomination features are required, because index 1 is taken as the
            // blast bet. A shorter list aborts initialization.
            if (features.Count <= 1)
            {
                throw new System.InvalidOperationException("The server did not provide features configuration!");
            }

            var betForBlast = features[1];

            _betForBlastValue = MachineEnvironment.BetManager.GetBetValue(betForBlast);
            MachineEnvironment.EventAggregator.SendMessage<StateChanged>(new StateChanged(IsBetEnoughForBlast));
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.ParamedEntering += InitGameParamedEntering;
            MachineEnvironment.Footer.OnBigButtonsEnableChanged += BlastButtonEnable;
        }

        public override void Unsubscribe()
        {
            // Handlers are removed only when a state machine exists. Removing the MakeRequest
            // handler is harmless if it was never added.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntering -= InitGameParamedEntering;
                GameStateMachine.MakeRequest.ParamedEntering -= MakeRequestParamedEntering;
            }

            MachineEnvironment.Footer.OnBigButtonsEnableChanged -= BlastButtonEnable;
            base.Unsubscribe();
        }

        private void InitGameParamedEntering(SpinResponse current, SpinResponse previous)
        {
            if (_isInitialized)
            {
                return;
            }

            // True when the detector finds no active free spins. In that case the start animation
            // plays, and MakeRequest is watched so that a spin request during the animation can
            // suppress the tooltip.
            if (IsActiveStartAnimation(current, previous))
            {
                GameStateMachine.MakeRequest.ParamedEntering += MakeRequestParamedEntering;
                _featureBlast.FeatureBlastContainer_Start();
            }
            else
            {
                // With the animation skipped, StartActionDone is not needed. The state is applied
                // directly with isInitGame true, which sends no StateChanged.
                _featureBlast.StartActionDone -= FeatureBlastStartActionDone;
                StateSwitch(true);
            }
            _isInitialized = true;
        }

        private void MakeRequestParamedEntering(SpinResponse current, SpinResponse previous)
        {
            _isLockTooltipOnStart = true;
        }

        protected virtual bool IsActiveStartAnimation(SpinResponse current, SpinResponse previous)
        {
            return !_detector.IsActive(current.ViewReels, current, previous);
        }

        /// <summary>
        /// Runs once: it unhooks itself, applies the bet state and shows the tooltip unless a
        /// request arrived meanwhile. Only then does it stop watching MakeRequest and reset the
        /// lock.
        /// </summary>
        private void FeatureBlastStartActionDone()
        {
            _featureBlast.StartActionDone -= FeatureBlastStartActionDone;
            StateSwitch(true);
            // Called before the lock is reset, so it still sees a lock set during the animation.
            ShowTooltip();
            GameStateMachine.MakeRequest.ParamedEntering -= MakeRequestParamedEntering;
            _isLockTooltipOnStart = false;
        }

        /// <summary>
        /// async void, so the caller carries on without waiting for the tooltip to appear.
        /// </summary>
        private async void ShowTooltip()
        {
            if (!_isLockTooltipOnStart)
                await _tooltip.ShowAsync();
        }

        private async void OnLogoClickedAsync()
        {
            if (_isBlastButtonEnable)
                await _tooltip.OnLogoClickedAsync();
        }

        private void BlastButtonEnable(bool isEnable)
        {
            _isBlastButtonEnable = isEnable;

            if (isEnable)
            {
                _featureBlast.FeatureBlastButton_Up();
            }
            else
            {
                _featureBlast.FeatureBlastButton_Disable();
            }
        }

        protected virtual void AddFeatureBlastToHolder()
        {
            // ReSharper disable once PossibleNullReferenceException
            var featureBlastHolder = MachineEnvironment.SlotScene.FindById(FeatureBoostHolder).CreatePlaceholderBridge();
            featureBlastHolder.SetSingleChild(_featureBlast.Root);
        }

        public void Handle(BetChanged message)
        {
            StateSwitch(false);
        }

        /// <summary>
        /// Acts only when the bet crosses the threshold. For example, if the flag is false and the
        /// bet rises to the blast value, the container gets its Inactive state, the flag becomes
        /// true and, outside init, StateChanged(true) is sent. A bet that stays on the same side
        /// returns early.
        /// </summary>
        private void StateSwitch(bool isInitGame)
        {
            if (IsBetEnoughForBlast)
            {
                if (_isBlastActive)
                {
                    return;
                }

                _featureBlast.FeatureBlastContainer_Inactive();
                _isBlastActive = true;
            }
            else
            {
                if (!_isBlastActive)
                {
                    return;
                }

                _featureBlast.FeatureBlastContainer_Active();
                _isBlastActive = false;
            }

            // Skipped during init because ProcessServerResponse already sent a StateChanged.
            if (!isInitGame)
                MachineEnvironment.EventAggregator.SendMessage<StateChanged>(new StateChanged(_isBlastActive));
        }

        /// <summary>
        /// On a click, a player who cannot afford the blast bet gets the out-of-coins popup, and a
        /// player whose bet is below the blast value has the bet raised. If the bet already
        /// suffices, nothing happens.
        /// </summary>
        private void SetBet()
        {
            if (!_isBlastButtonEnable)
                return;

            if (!IsPlayerCoinsEnoughForBoost)
            {
                RaiseOutOfCoinsAsync();
            }
            else if (!IsBetEnoughForBlast)
            {
                ChangeBet();
            }
        }

        protected virtual void ChangeBet()
        {
            // Sets the feature value first, so the BetChanged that follows carries the updated
            // line count and total.
            MachineEnvironment.BetManager.SetFeatureValue((int)_betForBlastValue);
            MachineEnvironment.EventAggregator.SendMessage<BetChanged>(new BetChanged(MachineEnvironment.BetManager.LinesCount, MachineEnvironment.BetManager.TotalFeatureValue, false));
        }

        private async void RaiseOutOfCoinsAsync()
        {
            var popupAwaiter = new Awaiter();
            popupAwaiter.AddRef();

            // PopupIsOpened is sent right after the popup request, and PopupIsClosed only after
            // the awaiter completes, so the two messages bracket the popup.
            MachineEnvironment.EventAggregator.SendMessage(new OutOfCoinsPopup(popupAwaiter));
            MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();

            await popupAwaiter;

            MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
        }
    }

    internal class FeatureBlastTooltip
    {
        /// <summary>
        /// Holds "default", "show" or "hide". Only "show" is tested, through IsShowed.
        /// </summary>
        private string _state;
        private bool _isLogoClicked;

        private readonly Evtero.Game _game;
        private readonly IFeatureBlastTooltipItem _tooltip;

        public bool IsShowed => _state == "show";

        public FeatureBlastTooltip(IFeatureBlastTooltipItem tooltip, ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment environment)
        {
            _tooltip = tooltip;
            _game = environment.Game;
            _state = "default";
        }

        public Task OnLogoClickedAsync()
        {
            // The flag makes the next touch-up be consumed instead of hiding the tooltip.
            _isLogoClicked = true;
            return ShowAsync();
        }

        public async Task ShowAsync()
        {
            if (!IsShowed)
            {
                await _tooltip.ShowTooltipAsync();
                // Removing the handler before adding it keeps a single subscription across
                // repeated shows.
                _game.Platform.TouchPanel.Up -= TouchPanelOnUpAsync;
                _game.Platform.TouchPanel.Up += TouchPanelOnUpAsync;
                // Cleared only when a show actually ran. If the tooltip was already shown, a logo
                // click leaves the flag set, so the next touch-up is swallowed.
                _isLogoClicked = false;
            }
            // Set only after the show completes, so IsShowed stays false while the show is in
            // progress.
            _state = "show";
        }

        public void Deinitialize()
        {
            _game.Platform.TouchPanel.Up -= TouchPanelOnUpAsync;
        }

        private Task HideAsync()
        {
            return DeactivateAsync();
        }

        private async Task DeactivateAsync()
        {
            if (IsShowed)
            {
                // The touch handler is unhooked before the hide runs, so touches during the hide
                // start no second hide.
                _game.Platform.TouchPanel.Up -= TouchPanelOnUpAsync;
                await _tooltip.HideTooltipAsync();
            }
            _state = "hide";
        }

        private async void TouchPanelOnUpAsync(Evtero.Input.Touch touch, Evtero.Input.Touch touch1)
        {
            // Each touch-up either consumes a pending logo-click flag or hides the tooltip.
            if (_isLogoClicked)
            {
                _isLogoClicked = false;
            }
            else
            {
                await HideAsync();
            }
        }
    }
}
