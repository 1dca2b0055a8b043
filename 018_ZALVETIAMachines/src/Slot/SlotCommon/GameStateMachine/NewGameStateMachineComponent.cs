using System.Threading;
using System.Threading.Tasks;
using Evtero;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin.Model;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine
{
    /// <summary>
    /// Makes the slot's game state machine when it loads and puts it into the environment, and asks the server
    /// for its spins: on the current bet, with the cheat chosen in the cheat area (cleared once answered).
    /// </summary>
    public class NewGameStateMachineComponent : SlotComponent, ISpinRequestor<SpinResponse>
    {
        protected GameStateMachine<SpinResponse> _gameStateMachine;
        protected IFramePulse _framePulse;
        protected GameEnvironment _gameEnvironment;
        protected GameInfo _gameInfo;
        protected CancellationTokenSource _cancellationTokenSource;
        protected GameFeatureManager _gameFeatureManager;
        protected AbstractCheatArea _cheatArea;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _framePulse = context.Game.FramePulse;
            _gameEnvironment = MachineEnvironment;
            _gameInfo = context.GameInfo;
            _cancellationTokenSource = context.CancellationTokenSource;
            CreateGameStateMachine();
        }

        /// <summary>The bet manager and the cheat area are known once the game has started.</summary>
        public override void Initialize()
        {
            base.Initialize();
            _gameFeatureManager = MachineEnvironment.BetManager;
            _cheatArea = MachineEnvironment.CheatArea;
        }

        protected virtual void CreateGameStateMachine()
        {
            _gameStateMachine = new GameStateMachine<SpinResponse>(_framePulse, this);
            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }

        public virtual async Task<SpinResponse> DoRequest()
        {
            var response = await MachineEnvironment.SpinFacade.SpinAsync(_gameFeatureManager, _gameInfo.gameSubTypeId,
                _cheatArea, _cancellationTokenSource.Token);
            if (_cheatArea != null)
            {
                _cheatArea.LastCheat = ApiRequest.Cheat.None;
            }
            return response;
        }
    }
}
