/*
 * Runs the sticky-icon respin round on a separate respin slot. HandleFeatureAsync shows the
 * counter, switches to the respin slot, places the initial sticky icons, shows the special icon
 * panel, hooks the MakeRequest state and sends RespinEvents.Start. Each respin decrements the
 * local count on MakeRequest Entering and sticks icons on ParamedEntered. Each Feature state entry
 * then updates the panel and highlights the icons. Once the count is zero or below, it plays the
 * win, restores the regular slot, sends RespinEvents.End and finishes the feature with
 * LastResponse.WinAmount.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using ZALVETIA.Machines.Shared.Slot;
    using ZALVETIA.Machines.Shared.Slot.Common;
    using ZALVETIA.Machines.Shared.Slot.ReelNetAPI;
    using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
    using ZALVETIA.Machines.Slot.Events;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.RespinsSlot;
    using ZALVETIA.Machines.Slot.SlotCommon;

    using global::Evtero;
    using global::Evtero.Ext;
    using global::Evtero.Scene.V3;

    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Components.BoardGame;
    using RespinEvents = ZALVETIA.Machines.Slot.Events.RespinEvents;

    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.GameStateMachine.States;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.V2ToV3Migration;

    using Slots.Common.API.Model.Machine;
    using Slots.Common.Utils.Machines;

    using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;

    internal class Slot212RespinFeatureHandlerComponent : StateRequiredDanceBoardFeatureHandlerComponent
    {
        /// <summary>
        /// The same two indices are passed twice to the switcher, and Switch moves between them.
        /// </summary>
        private const int RegularSlotIndex = 0;
        private const int RespinSlotIndex = 1;

        private FeatureRespinStateMachine<SpinResponse> _stm;
        private MultiEngine.SlotSwitch.ISlotSwitcher _slotSwitcher;
        private readonly IRespinCounterPanel _respinCounterPanel;
        private Slot212StickyIconController _stickyIconsController;
        private ISpecialIconPanelController<SpecialIconWinItem> _panelController;
        private EventListener<ReelEngine, int> _eventListener;
        private IFramePulse _framePulse;

        private readonly ICondition _handleCondition;
        /// <summary>
        /// Starts true so that OnFeature ignores Feature entries until HandleFeatureAsync sets it
        /// false; _handleCondition is its negation, so the reel-stop listener acts only while a
        /// round is open.
        /// </summary>
        private bool _isFeatureHandled = true;
        /// <summary>
        /// Remaining respins: set from the response, decremented per request, and forced to 0 when
        /// the grid fills.
        /// </summary>
        private int _respinCount;

        public Slot212RespinFeatureHandlerComponent(
            IStateRequestHelper stateRequestHelper,
            IRespinCounterPanel respinCounterPanel,
            params int[] featureIds)
            : base(stateRequestHelper, featureIds)
        {
            this._respinCounterPanel = respinCounterPanel;
            this._handleCondition = new FuncCondition(() => !this._isFeatureHandled);
        }

        public override void Initialize()
        {
            base.Initialize();

            this._framePulse = this.MachineEnvironment.Game.FramePulse;

            var machineEnv = (MultiEngineMachineEnvironment)this.MachineEnvironment;
            var reelEngines = machineEnv.MultiReelEngines.ReelEngines;
            // The listener watches ReelStoped on the engine at the first respin engine index; the
            // two lambdas tell it how to attach and detach its handler.
            var reelEngine = reelEngines[Slot190.Slot190Constants.RespinEngineIndexes.First()];

            this._eventListener = new EventListener<ReelEngine, int>(reelEngine);
            this._eventListener.Subscribe((engine, action) => engine.ReelStoped += action);
            this._eventListener.Unsubscribe((engine, action) => engine.ReelStoped -= action);

            this._slotSwitcher = new Slot190.SlotSwitch.Slot190SlotSwitcher(
                reelEngines,
                machineEnv.SlotScene,
                RegularSlotIndex,
                RespinSlotIndex,
                RegularSlotIndex,
                RespinSlotIndex,
                Slot190.Slot190Constants.RespinEngineIndexes);

            // Initialize is called here, before HandleFeatureAsync or ProcessFeatureAsync can call
            // Switch.
            this._slotSwitcher.Initialize();

            var spinSlot = this.MachineEnvironment.SlotScene.FindById<ContainerNode>("slot_1");

            this._stickyIconsController = new Slot212StickyIconController(
                spinSlot,
                MachineEnvironment.SoundsScene.FindById<AbstractNode>("dice_landing").GetSound(),
                this.MachineEnvironment.ReelConfig,
                this.MachineEnvironment.SlotUiControlFactory,
                Slot212Constants.StickyIconsOverlayMapping,
                this._eventListener);


            var builder = new Slot212SpecialIconPanelBuilder(MachineEnvironment.SlotScene);
            this._panelController = builder.Build();
        }

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            // The assignment caches the state machine in _stm, which Subscribe and Unsubscribe use
            // to reach the Feature state.
            return this._stm = this.MachineEnvironment.GetGameStateMachine<FeatureRespinStateMachine<SpinResponse>>();
        }

        public override void Subscribe()
        {
            base.Subscribe();

            this._stm.Feature.Entering += this.OnFeature;
        }

        public override void Unsubscribe()
        {
            // With no state machine there is nothing to detach, so the spin and feature hooks are
            // skipped and only the base is unsubscribed.
            if (this.GameStateMachine != null)
            {
                UnsubscribeOnSpin();
                this._stm.Feature.Entering -= this.OnFeature;
            }

            base.Unsubscribe();
        }

        public override void Dispose()
        {
            this._stickyIconsController.Clear();

            base.Dispose();
        }

        /// <summary>
        /// Copies only the respin count, view reels, features and sticky indexes into LastResponse;
        /// other fields keep their earlier values.
        /// </summary>
        protected override void ApplyStateResponse(SpinResponse stateResponse)
        {
            this.LastResponse.ReSpinCount = stateResponse.ReSpinCount;
            this.LastResponse.ViewReels = stateResponse.ViewReels;
            this.LastResponse.Features = stateResponse.Features;
            this.LastResponse.StickyIndexes = stateResponse.StickyIndexes;
        }
        
        /// <summary>
        /// _isFeatureHandled is cleared only after the icons have been placed awaited, the spin
        /// hooks attached and Start sent, so OnFeature does nothing until setup is complete.
        /// </summary>
        protected override async Task HandleFeatureAsync(SpinResponse response)
        {
            this._respinCount = response.ReSpinCount;
            this._respinCounterPanel.Show(this._respinCount);
            this._slotSwitcher.Switch(RespinSlotIndex);

            this._eventListener.StartListenWhile(this._handleCondition);
            await this._stickyIconsController.InitializeIconsAsync(response.FromStickyIndexes());
            this._panelController.Show(response.GetSpecialIconWinFeature());

            this.SubscribeOnSpin();
            this.MachineEnvironment.EventAggregator.SendMessage<RespinEvents.Start>();

            this._isFeatureHandled = false;

            this.RemoveFeatureHandler();
        }
        /// <summary>
        /// Runs before each request is made. For example, with 3 respins the count reaches 0 on the
        /// third request, and the Feature entry that follows ends the round.
        /// </summary>
        private void OnMakeRequestEntering()
        {
            this._respinCount--;
            this._respinCounterPanel.Decrement();
        }
        /// <summary>
        /// Rebuilds a round in progress from LastResponse, then moves the panel to the response's
        /// current win item.
        /// </summary>
        protected override async void RestoreFeature()
        {
            AddFeatureHandler();

            await HandleFeatureAsync(LastResponse);
            await this._panelController.SetCurrentAsync(LastResponse.GetSpecialIconWinItemFeature());

            this.RemoveFeatureHandler();
        }
        private void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            var icons = LastResponse.FromStickyIndexes();

            // When every icon position on the view reels is already sticky (for example 15 of 15),
            // no further respin can add one, so the count is zeroed to end the round after this
            // spin. The StickIconsAsync call that follows is not awaited.
            if (this.CurrentResponse.ViewReels.IconsCount() == icons.Count)
            {
                this._respinCount = 0;
            }

            this._stickyIconsController.StickIconsAsync(icons);
        }

        /// <summary>
        /// Called from the Feature state's Entering event, and does nothing outside an active
        /// round.
        /// </summary>
        public async void OnFeature()
        {
            if (this._isFeatureHandled)
            {
                return;
            }

            await this.ProcessFeatureAsync();
        }

        private async Task ProcessFeatureAsync()
        {
            this.AddFeatureHandler();

            await Task.WhenAll(
                this._panelController.SetCurrentAsync(this.CurrentResponse.GetSpecialIconWinItemFeature()),
                this._framePulse.StartActionAsync(this._stickyIconsController.GetHighlightAction()));

            // Respins remain: only the panel update and highlight play, and the handler is
            // released.
            if (this._respinCount > 0)
            {
                this.RemoveFeatureHandler();
                return;
            }

            // The spin hooks are removed before the win animation, so no further decrements or
            // icon sticks happen during the payout.
            this.UnsubscribeOnSpin();

            await Task.WhenAll(
                this._panelController.HighlightWinAsync(),
                this._framePulse.StartActionAsync(this._stickyIconsController.GetWinAction()));

            this._panelController.Hide();
            this._respinCounterPanel.Hide();
            this._slotSwitcher.Switch(RegularSlotIndex);

            this._stickyIconsController.Clear();
            // Setting the flag here makes later Feature entries no-ops and stops the reel-stop
            // listener through _handleCondition.
            this._isFeatureHandled = true;

            this.MachineEnvironment.EventAggregator.SendMessage<RespinEvents.End>();

            await this.FinishFeatureAsync(LastResponse.WinAmount);

            this.RemoveFeatureHandler();
        }
        
        private void SubscribeOnSpin()
        {
            GameStateMachine.MakeRequest.ParamedEntered += OnMakeRequest;
            GameStateMachine.MakeRequest.Entering += this.OnMakeRequestEntering;
        }

        private void UnsubscribeOnSpin()
        {
            GameStateMachine.MakeRequest.ParamedEntered -= OnMakeRequest;
            GameStateMachine.MakeRequest.Entering -= this.OnMakeRequestEntering;
        }
    }
}
