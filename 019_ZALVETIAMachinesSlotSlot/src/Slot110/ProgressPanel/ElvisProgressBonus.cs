using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Scene.V2ToV3Migration;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot110.ProgressPanel
{
    /// <summary>
    /// The full progress panel's bonus: its popup (the machine's progress bar scene) is put over the game and shown,
    /// the pick is sent to the game server, the popup plays its win and is taken away; the server's progressive
    /// prize is the bonus's prize.
    /// </summary>
    internal class ElvisProgressBonus : SlotBonus
    {
        public const string PopupPath = "slot/popups/progressbar/scene.object";

        private GameComponent _gameScene;

        public ElvisProgressBonus(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        public override void Initialize(MachineEnvironment machineEnvironment)
        {
            base.Initialize(machineEnvironment);
            _gameScene = machineEnvironment.GameScene;
        }

        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            _eventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
            var popup = ZALVETIA.Machines.Shared.Utils.Load(ResourceFactory, PopupPath, SceneVersion);
            popup.Initialize();
            _gameScene.AddChild(popup);
            try
            {
                await popup.PostStateMachineEventAsync("show");
                var response = await MinigameRequestor.SendScatterRequestAsync();
                await popup.PostStateMachineEventAsync("win");
                return new SlotBonusResult { ProgressivePrize = response.ProgressivePrize };
            }
            finally
            {
                _gameScene.RemoveChild(popup, ComponentRemoveMode.Remove);
                popup.Dispose();
            }
        }
    }
}
