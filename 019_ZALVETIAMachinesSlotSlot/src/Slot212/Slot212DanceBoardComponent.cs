/*
 * Runs the dance board feature through two boards: a preview board that stays in the scene, and a
 * popup board that is built fresh for each uncollected feature and played to the end. The preview
 * is refreshed from responses when the bet changes, and after state requests at spin start and
 * end. An uncollected board is played either when the init-game state is entered, from the start
 * response, or from Run, from the last response. Run holds the runner's awaiter until a
 * FeatureTriggered message arrives, plays a border animation, and then plays the popup board.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using ZALVETIA.Machines.Managers;
    using BetEvents = ZALVETIA.Machines.Slot.Events.BetEvents;
    using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
    using ZALVETIA.Machines.Shared.Slot.Events;
    using FeatureEvents = ZALVETIA.Machines.Shared.Slot.Events.FeatureEvents;
    using ZALVETIA.Machines.Shared.Slot.ReelNetAPI;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Components.BoardGame;
    using ZALVETIA.Machines.Slot.Events;
    using ZALVETIA.Machines.Slot.SlotCommon;

    using global::Evtero;

    using ReelsEngine;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using static ReelsEngine.EventArgs.FreeSpins;
    using ReelsEngine.V2ToV3Migration;

    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Utils.Machines;

    internal class Slot212DanceBoardComponent : ListenerSlotComponent,
                                                IListener<BetEvents.BetChanged>,
                                                IListener<Start>,
                                                IListener<End>,
                                                IRunnerComponent,
                                                IListener<DanceBoardEvents.FeatureTriggered>
    {
        private readonly IDanceBoardConfig _boardConfig;
        /// <summary>
        /// Holds the runner's awaiter between Run and the FeatureTriggered handler, which releases
        /// it once the message's own awaiter has completed.
        /// </summary>
        private readonly OnceDisposableAwaiter _featureAwaiter = new OnceDisposableAwaiter();
        private readonly IJackpotDataProvider _jackpotDataProvider;
        private readonly IStateRequestHelper _stateRequestHelper;
        /// <summary>
        /// Stays null until the awaited BuildAsync inside the async void Initialize returns, and
        /// the bet, Start and End handlers all dereference it.
        /// </summary>
        private IDanceBoardController<BetDanceBoardGameItem> _previewController;
        /// <summary>
        /// Kept so that ProcessBoardAsync can build a new popup controller for every feature it
        /// plays; the controller it builds is disposed each time.
        /// </summary>
        private IDanceBoardBuilder<BetDanceBoardGameItem> _mainControllerBuilder;
        private GameFeatureManager _betManager;

        private Evtero.Scene.V3.AbstractNode _boardBorder;
        /// <summary>
        /// Evaluated from LastResponse on every read, so it follows whichever response is current:
        /// true means the response reports no dance board steps left.
        /// </summary>
        private bool IsCollected
        {
            get { return !this.LastResponse.GetDanceBoardHasAvailableSteps(); }
        }

        public Slot212DanceBoardComponent(
            IDanceBoardConfig boardConfig,
            IJackpotDataProvider jackpotDataProvider,
            IStateRequestHelper stateRequestHelper)
        {
            this._boardConfig = boardConfig;
            this._jackpotDataProvider = jackpotDataProvider;
            this._stateRequestHelper = stateRequestHelper;
        }
        /// <summary>
        /// Looks up the "board_anim" border node and builds the preview board from the start
        /// response's feature for the current bet id; then keeps a popup builder for later
        /// features.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();

            this._betManager = this.MachineEnvironment.BetManager;
            
            this._boardBorder = this.MachineEnvironment.SlotScene.FindById<Evtero.Scene.V3.AbstractNode>("board_anim");


            this._previewController = await new PreviewDanceBoardBuilder(
                this._boardConfig,
                this.MachineEnvironment.SlotScene).BuildAsync(
                this.StartGameResponse.GetDanceBoardGameFeature(this._betManager.BetId));

            this._mainControllerBuilder = new Slot212PopupDanceBoardBuilder(
                this.MachineEnvironment.SlotUiControlFactory,
                this.MachineEnvironment.EventAggregator,
                this._boardConfig,
                this.MachineEnvironment.ServiceFacade,
                this.MachineEnvironment.BetManager,
                this.MachineEnvironment.GameInfo.gameSubTypeId,
                this._jackpotDataProvider);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            // One-shot hook: OnInitGame detaches itself, so a restored board is played at most
            // once per subscription.
            this.GameStateMachine.InitGame.Entered += this.OnInitGame;
        }

        private void OnInitGame()
        {
            this.GameStateMachine.InitGame.Entered -= this.OnInitGame;

            // Resuming a game that still has steps plays the start response's uncollected item
            // straight away; the returned task is not awaited.
            if (!this.IsCollected)
            {
                this.ProcessBoardAsync(this.StartGameResponse.GetDanceBoardGameNotCollectedItem());
            }
        }

        /// <summary>
        /// Returns without touching the awaiter when nothing is left to collect, so the runner does
        /// not wait.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            if (IsCollected)
            {
                return;
            }

            // AddRef is taken before the first await, so the runner's awaiter is already held when
            // control returns to the caller.
            awaiter.AddRef();

            this._featureAwaiter.Reset(awaiter);

            var feature = this.LastResponse.GetDanceBoardGameNotCollectedItem();

            // The state event is "anim_" plus the chip id with the lowest Priority, since OrderBy
            // sorts ascending. For example, chips (priority 2, id 7) and (priority 1, id 3) give
            // "anim_3". First throws if the message list is empty.
            await this._boardBorder.PostStateMachineEventAsync(
                string.Format(
                    "{0}_{1}",
                    "anim",
                    feature.ChipDanceBoardGameMessages.OrderBy(i => i.Priority).First().ChipId));

            await this.ProcessBoardAsync(feature);
        }

        public void Handle(BetEvents.BetChanged message)
        {
            // Uses CurrentResponse's feature for the new bet id; the update task is not awaited.
            this._previewController.UpdateAsync(this.CurrentResponse.GetDanceBoardGameFeature(this._betManager.BetId));
        }


        /// <summary>
        /// Sends AddFeatureHandler before the popup is built and RemoveFeatureHandler in an outer
        /// finally, so the remove is sent even if building or playing throws. The inner finally
        /// disposes the popup controller on every path. The preview is updated with the same
        /// feature only if the popup finished without an exception.
        /// </summary>
        private async Task ProcessBoardAsync(BetDanceBoardGameItem feature)
        {
            this.MachineEnvironment.EventAggregator.SendMessage(new FeatureEvents.AddFeatureHandler(nameof(Slot212DanceBoardComponent)));
            try
            {
                var controller = await this._mainControllerBuilder.BuildAsync(feature);
                try
                {
                    await controller.UpdateAsync(feature, this.MachineEnvironment.CancellationTokenSource.Token);
                }
                finally
                {
                    controller.Dispose();
                }
                await this._previewController.UpdateAsync(feature, this.MachineEnvironment.CancellationTokenSource.Token);
            }
            finally
            {
                this.MachineEnvironment.EventAggregator.SendMessage(new FeatureEvents.RemoveFeatureHandler(nameof(Slot212DanceBoardComponent)));
            }
        }

        public override void Dispose()
        {
            this._previewController.Dispose();

            base.Dispose();
        }

        public async void Handle(DanceBoardEvents.FeatureTriggered message)
        {
            await message;
            this._featureAwaiter.Release();
        }

        /// <summary>
        /// The state request is started before waiting on the Start awaiter, so both run at once; a
        /// null response leaves the preview as it is.
        /// </summary>
        public async void Handle(Start message)
        {
            var getStateAwaiter = this._stateRequestHelper.GetStateAsync();

            await Task.WhenAll(message.Awaiter.Task, getStateAwaiter);

            var response = getStateAwaiter.Result;
            if (response == null) return;

            await this._previewController.UpdateAsync(
                response.GetDanceBoardGameFeature(this._betManager.BetId));
        }

        public async void Handle(End message)
        {
            // The state is fetched and its Features copied into LastResponse before waiting on the
            // End awaiter; a null state skips both the copy and the preview refresh.
            var state = await this._stateRequestHelper.GetStateAsync();

            if (state == null) return;

            this.LastResponse.Features = state.Features;

            await message.Awaiter;

            await this._previewController.UpdateAsync(
                this.LastResponse.GetDanceBoardGameFeature(this._betManager.BetId));
        }
    }
}
