using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Lions
{
    /// <summary>
    /// The two lions beside the bowls (their callers: the re-spins' workers and flows, the pots): each a
    /// scene node named by its bowl's key that plays its states, the re-spins' form of a state where the callers ask
    /// for it. The nodes' and states' names are invented (no file gives them); a lion the scene lacks plays nothing.
    /// </summary>
    public abstract class Slot414LionsProcessorBase : ISlot414LionsProcessor
    {
        private const string IdleState = "idle";
        private const string WakeUpState = "wake_up";
        private const string PuffUpState = "puff_up";
        private const string RoarState = "roar";
        private const string ReSpinSuffix = "_respin";

        private readonly ISlotSceneProvider _sceneProvider;
        private readonly Slot367ProgressionConfig _progressionConfig;
        private readonly IFramePulse _framePulse;

        protected Slot414LionsProcessorBase(bool isFreeSpins, ISlotSceneProvider sceneProvider, Slot367ProgressionConfig progressionConfig,
            IFramePulse framePulse)
        {
            IsFreeSpins = isFreeSpins;
            _sceneProvider = sceneProvider;
            _progressionConfig = progressionConfig;
            _framePulse = framePulse;
        }

        public bool IsFreeSpins { get; set; }

        /// <summary>The lion's node of a bowl's key.</summary>
        protected abstract string LionNodePattern { get; }

        public void InitializeStates(bool isReSpins = true)
        {
            Lion(_progressionConfig.LeftBowlKey)?.PostStateMachineEvent(State(IdleState, isReSpins));
            Lion(_progressionConfig.RightBowlKey)?.PostStateMachineEvent(State(IdleState, isReSpins));
        }

        /// <summary>The roar of the lion (or both) whose re-spins the mode is.</summary>
        public Task GetLionRoarActions(Slot367RespinMode reSpinMode, CancellationToken token, bool isReSpin = false)
        {
            AbstractIntervalAction action = reSpinMode switch
            {
                Slot367RespinMode.LeftLion => LionRoar(_progressionConfig.LeftBowlKey, isReSpin),
                Slot367RespinMode.RightLion => LionRoar(_progressionConfig.RightBowlKey, isReSpin),
                Slot367RespinMode.BothLions or Slot367RespinMode.BothPots => BothLionsRoar(isReSpin),
                _ => new EmptyIntervalAction(0)
            };
            return _framePulse.StartActionSafeAsync(action, token);
        }

        public AbstractIntervalAction LionPuffUp(string key, bool isReSpin = false) => Play(key, State(PuffUpState, isReSpin));

        public AbstractIntervalAction LionWakeUp(string key) => Play(key, WakeUpState);

        public AbstractIntervalAction BothLionsRoar(bool isReSpin) =>
            new ParallelInterval(LionRoar(_progressionConfig.LeftBowlKey, isReSpin), LionRoar(_progressionConfig.RightBowlKey, isReSpin));

        public AbstractIntervalAction LionRoar(string key, bool isReSpin = false) => Play(key, State(RoarState, isReSpin));

        private static string State(string state, bool isReSpin) => isReSpin ? state + ReSpinSuffix : state;

        private ControlNode Lion(string key) => _sceneProvider.SlotScene.FindById<ControlNode>(string.Format(LionNodePattern, key));

        private AbstractIntervalAction Play(string key, string state)
        {
            var lion = Lion(key);
            return lion == null ? new EmptyIntervalAction(0) : lion.PostStateMachineEventAndWait(state);
        }
    }

    /// <summary>The base game's lions (nodes "lion_{key}", invented).</summary>
    public class Slot414DefaultLionsProcessor : Slot414LionsProcessorBase
    {
        public Slot414DefaultLionsProcessor(bool isFreeSpins, ISlotSceneProvider sceneProvider, Slot367ProgressionConfig progressionConfig,
            IFramePulse framePulse)
            : base(isFreeSpins, sceneProvider, progressionConfig, framePulse)
        {
        }

        protected override string LionNodePattern => "lion_{0}";
    }

    /// <summary>The free spins' lions, beside the extended grid (nodes "fs_lion_{key}", invented).</summary>
    public class Slot414ExtendedLionsProcessor : Slot414LionsProcessorBase
    {
        public Slot414ExtendedLionsProcessor(bool isFreeSpins, ISlotSceneProvider sceneProvider, Slot367ProgressionConfig progressionConfig,
            IFramePulse framePulse)
            : base(isFreeSpins, sceneProvider, progressionConfig, framePulse)
        {
        }

        protected override string LionNodePattern => "fs_lion_{0}";
    }
}
