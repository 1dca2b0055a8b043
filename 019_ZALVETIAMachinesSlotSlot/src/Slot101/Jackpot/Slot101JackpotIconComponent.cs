using System.Linq;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot101.Jackpot
{
    /// <summary>
    /// Machine 101's jackpot icon over its reels (the slot scene's `jackpot_icon`, an invented name): it plays `anim`
    /// as the reels stop on a won jackpot (a progressive state that reached its checkpoints, as 101's footer reads it)
    /// and goes back to `default` as the next spin is asked. Nothing where the scene holds no such icon.
    /// </summary>
    internal class Slot101JackpotIconComponent : EnvironmentComponent
    {
        private const string JackpotIconId = "jackpot_icon";
        private GameComponent _jackpotIcon;

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _jackpotIcon = scene.BfSearch<GameComponent>(JackpotIconId);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.Stop.ParamedEntered += OnStop;
            GameStateMachine.MakeRequest.ParamedEntering += OnRequest;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Stop.ParamedEntered -= OnStop;
                GameStateMachine.MakeRequest.ParamedEntering -= OnRequest;
            }
            base.Unsubscribe();
        }

        private void OnStop(SpinResponse current, SpinResponse previous)
        {
            if (current?.ProgressiveStates != null && SpinResponseExtensions.ProgressiveStates(current).Any(state => state.checkpoints != null))
            {
                _jackpotIcon?.PostStateMachineEvent("anim");
            }
        }

        private void OnRequest(SpinResponse current, SpinResponse previous)
        {
            _jackpotIcon?.PostStateMachineEvent("default");
        }
    }
}
