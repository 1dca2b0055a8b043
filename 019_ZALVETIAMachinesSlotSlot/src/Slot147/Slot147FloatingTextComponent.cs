using Evtero.Components;
using Evtero.Ext;
using Evtero.Utils;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    /// <summary>
    /// Machine 147's floating text: as the reels stop on a win of at least the config's multiple of the total bet, the
    /// slot scene's `floating_text` (an invented name) shows the win in its `text` and floats (`show`); it goes back
    /// (`default`) as the next spin is asked. Nothing where the scene holds no such text.
    /// </summary>
    internal class Slot147FloatingTextComponent : SlotComponent
    {
        private const string FloatingTextId = "floating_text";
        private const string TextId = "text";

        private readonly Slot147Config _config;
        private GameComponent _floatingText;

        public Slot147FloatingTextComponent(Slot147Config config)
        {
            _config = config;
        }

        public override void Initialize()
        {
            base.Initialize();
            _floatingText = MachineEnvironment.SlotScene?.BfSearch<GameComponent>(FloatingTextId);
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
            var totalBet = MachineEnvironment.BetManager.TotalFeatureValue;
            if (_floatingText == null || current == null || current.WinAmount <= 0
                || current.WinAmount < (double)_config.FloatingTextMinimalWinMultiplier * totalBet)
            {
                return;
            }

            _floatingText.BfSearch<GameComponent>(TextId)?.ChangeText(current.WinAmount.ToCommaSeparatedString());
            _floatingText.PostStateMachineEvent("show");
        }

        private void OnRequest(SpinResponse current, SpinResponse previous)
        {
            _floatingText?.PostStateMachineEvent("default");
        }
    }
}
