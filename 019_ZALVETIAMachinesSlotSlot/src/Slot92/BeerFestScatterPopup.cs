/*
 * Scatter popup that reveals results after a button is picked. OnButtonSelected waits for the base
 * handling, then writes the chosen game's free spin count on the picked button and plays its win
 * state. It then fills every other button with the free spin count of the scatter info at the same
 * index and plays its dim state. After a fixed three-second pause, it reports the selection
 * through Finished.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V2;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V2;
using Slots.Common.Machines;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    internal class BeerFestScatterPopup : AbstractScatterPopup
    {
        private const string TEXT_PATTERN = "result";
        private const string WIN_STATE = "win_{0}";
        private const string LOSE_STATE = "dim_{0}";

        private readonly SceneObject _instruction;

        public BeerFestScatterPopup(ScatterGameRequestAsync scatterGameRequest, 
                                    IResourceFactory resourceFactory, 
                                    long totalBet, 
                                    ScatterPopupConfigurationDto dto,
                                    SceneVersion version)
            : base(scatterGameRequest, resourceFactory, totalBet, dto, version)
        {
            // Looked up once in the scene, and its anim event is posted after each selection.
            _instruction = Scene.BfSearch<SceneObject>("instruction");
        }

        protected override async Task OnButtonSelected(int index)
        {
            await base.OnButtonSelected(index);

            GameComponent selectedButton = _buttons[index];

            selectedButton.BfSearch<BitmapTextSceneObject>(TEXT_PATTERN).TextRenderer.Text = _gameSelected.SelectedInfo.FreeSpinCount.ToCommaSeparatedString();
            _instruction.PostStateMachineEvent("anim");
            // State names are built from game ids, so id 2 posts win_2. Only this animation is
            // awaited; the dim states of the other buttons start without waiting.
            await selectedButton.PostStateMachineEventAsync(string.Format(WIN_STATE, _gameSelected.SelectedInfo.Id));

            for (int i = 0; i < _buttons.Length; i++)
            {
                if (i != index)
                {
                    var button = _buttons[i] as SceneObject;
                    button.BfSearch<BitmapTextSceneObject>(TEXT_PATTERN).TextRenderer.Text = _gameSelected.ScatterInfos[i].FreeSpinCount.ToCommaSeparatedString();
                    button.PostStateMachineEvent(string.Format(LOSE_STATE, _gameSelected.ScatterInfos[i].Id));
                }
            }

            await GameTimer.Wait(3000);
            
            Finished(_gameSelected);
        }
    }
}
