using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Shared.Slot.BowlProgression
{
    /// <summary>
    /// One bowl on the slot's scene (the node named as the bowl) and its hit animation (its child node): the
    /// bowl shows the state its fill reached (state_N, up to the configuration's highest), its idle look
    /// (default) and its win (win, held for the configured time); a scatter that lands in it plays its hit.
    /// </summary>
    public class SlotBowlController
    {
        private const string StatePattern = "state_{0}";
        private const string DefaultState = "default";
        private const string WinState = "win";
        private const string HitState = "hit";

        private readonly string _hitAnimName;
        private readonly BowlConfiguration _configuration;
        private readonly ISlotSceneProvider _sceneProvider;
        private readonly IFramePulse _framePulse;

        public SlotBowlController(string bowlAnimationName, string hitAnimName, BowlConfiguration configResolver,
            ISlotSceneProvider sceneProvider, IFramePulse framePulse)
        {
            Name = bowlAnimationName;
            _hitAnimName = hitAnimName;
            _configuration = configResolver;
            _sceneProvider = sceneProvider;
            _framePulse = framePulse;
        }

        /// <summary>The bowl's name: its node on the scene and its milestone's key.</summary>
        public string Name { get; }

        private ControlNode Bowl => _sceneProvider.SlotScene?.FindById<ControlNode>(Name);

        public void SetState(int state)
        {
            Bowl?.PostStateMachineEvent(string.Format(StatePattern, Math.Clamp(state, 0, _configuration.MaxState)));
        }

        public void Default()
        {
            Bowl?.PostStateMachineEvent(DefaultState);
        }

        public void Win()
        {
            Bowl?.PostStateMachineEvent(WinState);
        }

        public Task WinAsync(CancellationToken token)
        {
            Win();
            return GameTimer.Wait(_configuration.WinAnimationDuration, _framePulse, token);
        }

        public AbstractIntervalAction GetHitAction()
        {
            return new FuncIntervalAction(() => Bowl?.FindById<ControlNode>(_hitAnimName)?.PostStateMachineEvent(HitState));
        }
    }
}
