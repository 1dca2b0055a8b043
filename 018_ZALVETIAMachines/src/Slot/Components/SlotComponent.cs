using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Components;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Base of the slot game's parts: it keeps the machine environment and the load context it is given and
    /// the game state machine it asks for; every step of the life cycle does nothing unless overridden.
    /// </summary>
    public abstract class SlotComponent : ISlotComponent
    {
        /// <summary>The machine environment, set by the game before Load.</summary>
        protected MachineEnvironment MachineEnvironment { get; private set; }

        /// <summary>The context the component was loaded with.</summary>
        protected LoadContext LoadContext { get; private set; }

        /// <summary>The game state machine, known after InitializeStateMachine.</summary>
        protected GameStateMachine<SpinResponse> GameStateMachine { get; private set; }

        /// <summary>The state machine's request state (the spin asked of the server); known once the state machine is.</summary>
        protected MakeRequest<SpinResponse> MakeRequestState => GameStateMachine.MakeRequest;

        /// <summary>The spin response the state machine holds (the last one asked for); a machine with none, its reels game's.</summary>
        protected SpinResponse CurrentResponse => GameStateMachine != null ? GameStateMachine.MakeRequest.CurrentResponse : LoadContext?.ReelsGame?.CurrentResponse;

        /// <summary>The spin response before it.</summary>
        protected SpinResponse PreviousResponse => GameStateMachine?.MakeRequest.PreviousResponse;

        /// <summary>The last spin the slot shows: the current response, else (before the first spin) the start response's spin.</summary>
        protected SpinResponse LastResponse => CurrentResponse ?? MachineEnvironment?.ResponseWrapper?.REStartGameResponse?.SpinResponse;

        /// <summary>The start response's spin (what the slot opened on).</summary>
        protected SpinResponse StartGameResponse => MachineEnvironment?.ResponseWrapper?.REStartGameResponse?.SpinResponse;

        protected Game Game => MachineEnvironment?.Game;

        /// <summary>The machine environment under the name it is set by (164's domino feature reads it so).</summary>
        protected MachineEnvironment GameEnvironment => MachineEnvironment;

        /// <summary>The server's last spin result.</summary>
        protected SpinResult SpinResult => MachineEnvironment?.ResponseWrapper?.SpinResult;

        public virtual void SetGameEnvironment(MachineEnvironment environment)
        {
            MachineEnvironment = environment;
        }

        public virtual void Load(LoadContext context)
        {
            LoadContext = context;
        }

        public void InitializeStateMachine()
        {
            GameStateMachine = GetStateMachineInternal();
        }

        /// <summary>The state machine this component listens to; components of other machines override it.</summary>
        protected virtual GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            return MachineEnvironment?.GetGameStateMachine<GameStateMachine<SpinResponse>>();
        }

        public virtual void OnGameSceneLoaded(GameComponent scene)
        {
        }

        public virtual void Subscribe()
        {
        }

        /// <summary>
        /// The component's asynchronous readying (its InitializeAsync: 421's prize bar makes its carts so), started as the
        /// game initializes it (the game calls Initialize alone) and awaited by the game before its first spin; its failure is
        /// logged, as its handlers log theirs.
        /// </summary>
        public Task Initialized { get; private set; } = Task.CompletedTask;

        public virtual void Initialize()
        {
            Initialized = ReadyAsync();
        }

        private async Task ReadyAsync()
        {
            try
            {
                await InitializeAsync(MachineEnvironment?.CancellationTokenSource?.Token ?? CancellationToken.None);
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (System.Exception e)
            {
                Evtero.Dev.Log.Error($"Error in {GetType().Name} while it initialized", e);
            }
        }

        public virtual Task InitializeAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }

        public virtual void Unsubscribe()
        {
        }

        public virtual void Deinitialize()
        {
        }

        public virtual void Unload(LoadContext context)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
