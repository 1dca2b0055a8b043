/*
 * Runs a scatter pick popup. After the base selection it writes each option's re-spin count into
 * that button's win text, plays win on the chosen button and dimmed on the rest, switches the
 * instruction to its win state, waits three seconds and raises Finished with the selected game.
 * ParseResponse marks the game as a re-spin and swaps the server's chosen scatter info into the
 * player's picked index.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V2;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using Slots.Common.Utils;
using ScatterResponse = ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot178.Scatter
{
    internal class Slot178ScatterPopupV2 : AbstractScatterPopup
    {
        private const string TextPattern = "win_text";
        private readonly GameComponent _instructionSceneObject;

        public Slot178ScatterPopupV2(ScatterGameRequestAsync scatterGameRequest, IResourceFactory resourceFactory,
            long totalBet, ScatterPopupConfigurationDto dto, ContentSystem.Scenes.SceneVersion sceneVersion)
            : base(scatterGameRequest, resourceFactory, totalBet, dto, sceneVersion)
        {
            // The instruction object is looked up once, when the popup is constructed.
            _instructionSceneObject = Scene.FindById("instruction");
        }

        protected override async Task OnButtonSelected(int index)
        {
            await base.OnButtonSelected(index);
            SetTextButtonValues();
            AnimateButtons(index);
            ShowWinTitle();
            // The 3000 ms pause keeps the win states visible before Finished is raised.
            await GameTimer.Wait(3000);
            Finished.Invoke(_gameSelected);
        }

        private void ShowWinTitle()
        {
            _instructionSceneObject.PostStateMachineEvent("win");
        }

        private void SetTextButtonValues()
        {
            // Button i reads ScatterInfos[i], so ScatterInfos must hold an entry for every button,
            // in button order.
            _buttons.ForEach((btn, index) => btn.BfSearch(TextPattern).GetFormattedTextLine().Number = _gameSelected.ScatterInfos[index].ReSpinCount);
        }

        private void AnimateButtons(int selectedIndex)
        {
            _buttons.ForEach((button, index) =>
            {
                var state = selectedIndex == index ? "win" : "dimmed";
                button.PostStateMachineEvent(state);
            });
        }

        protected override void ParseResponse(ScatterResponse response)
        {
            _gameSelected.Type = FeaturedType.ReSpin;
            var tempScatterInfo = response.ScatterInfos[_gameSelected.SelectedIndex];
            // Example: picked index 0 and Choose 2 trade places, so [A,B,C] becomes [C,B,A]. When
            // both indexes are equal, the list is unchanged.
            response.ScatterInfos[_gameSelected.SelectedIndex] = response.ScatterInfos[response.Choose];
            response.ScatterInfos[response.Choose] = tempScatterInfo;
        }
    }
}
