using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using Slots.Common.Plugin.Model;
using XLog;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace ZALVETIA.Machines.Slot.SlotMarket
{
    /// <summary>
    /// A slot market's requests: the game's state (asked again while the request fails, kept as the last start and
    /// handed to OnStartGameReceived) and an item's collect, the bonus call selecting the item's id.
    /// </summary>
    public abstract class BaseSlotMarketRequestHelperComponent : SlotComponent, ISlotMarketRequestHelper
    {
        private readonly Logger _log;

        protected BaseSlotMarketRequestHelperComponent(Logger log)
        {
            _log = log;
        }

        /// <summary>The last state the server told: the game's start until a state is asked.</summary>
        public StartGameResponse LastStartGame { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            LastStartGame = MachineEnvironment.ResponseWrapper.REStartGameResponse;
        }

        public async Task<StartGameResponse> GetStartGameResponseAsync()
        {
            var state = await MachineEnvironment.RequestFacade.CallAndRepeatWhileFails(
                () => MachineEnvironment.GameService.StateAsync(MachineEnvironment.GameInfo.gameSubTypeId));
            if (state == null)
                return null;
            LastStartGame = MachineEnvironment.ResponseConverter
                .Convert<Slots.Common.API.Model.Machine.StartGameResponse, StartGameResponse>(state);
            OnStartGameReceived(LastStartGame);
            return LastStartGame;
        }

        public async Task<T> CollectItemAsync<T>(int itemId, CancellationToken token) where T : CollectResponse
        {
            try
            {
                return await MachineEnvironment.RequestFacade.CallAndRepeatWhileFails(
                    () => MachineEnvironment.GameService.BonusAsync<T>(itemId, MachineEnvironment.GameInfo.gameSubTypeId,
                        BonusAction.Select), token);
            }
            catch (OperationCanceledException)
            {
                _log.Info($"The collect of item {itemId} was cancelled");
                return null;
            }
        }

        public abstract bool IsEnoughGemsToBuyCard(int gemsCount);

        protected virtual void OnStartGameReceived(StartGameResponse startGame)
        {
        }
    }
}
