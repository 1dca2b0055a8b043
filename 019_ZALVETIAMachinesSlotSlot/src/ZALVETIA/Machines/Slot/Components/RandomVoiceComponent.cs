using System;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// A voice line played at random before a win's lines (98, 111 and 115's action plans, as 93's feature plays its
    /// own): the game scene's "random_voice" node is reset to "default" and sent to "vo_N", N below the count the
    /// machine gives; a scene without the node plays none.
    /// </summary>
    public class RandomVoiceComponent : SlotComponent
    {
        private readonly int _voicesCount;
        private readonly Random _random = new Random();
        private GameComponent _randomVoice;

        public RandomVoiceComponent(int voicesCount)
        {
            _voicesCount = voicesCount;
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _randomVoice = scene.FindById<GameComponent>("random_voice");
        }

        /// <summary>The voice is chosen when the action runs, not when it is built.</summary>
        public AbstractIntervalAction GetRandomVoiceAction()
        {
            return new FuncIntervalAction(PlayRandomVoice);
        }

        private void PlayRandomVoice()
        {
            if (_randomVoice == null)
            {
                return;
            }

            _randomVoice.PostStateMachineEvent("default");
            _randomVoice.PostStateMachineEvent("vo_" + _random.Next(0, _voicesCount));
        }
    }
}
