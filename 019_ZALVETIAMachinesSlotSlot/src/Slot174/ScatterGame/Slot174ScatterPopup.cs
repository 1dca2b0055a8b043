/*
 * Shows the free spins choice popup loaded from its scene resource. After the pick, the server
 * response is rearranged so that the picked button holds the entry the server chose, and each
 * button shows its free spin count. The pick is then animated before the selection is reported.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V3;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.ScatterGame
{
    [SlotResource("slot/popups/scatter/scene.object")]
    internal class Slot174ScatterPopup : AbstractScatterPopup
    {
        public Slot174ScatterPopup(ContainerNode node) : base(node)
        {
        }

        public void Init(ScatterGameRequestAsync scatterGameRequest, ScatterPopupConfigurationDto dto)
        {
            PostInitialize(scatterGameRequest, dto);
        }

        protected override void OnEmptyResponse()
        {
            throw new InvalidOperationException("No server response.");
        }

        protected override void ParseResponse(ScatterResponse response)
        {
            // Swaps the entry at the picked index with the one at response.Choose, so the player's
            // button gets the server's result. For example, pick 2 with Choose 0 turns [A, B, C]
            // into [C, B, A]; when both indexes match, nothing moves.
            var info = response.ScatterInfos[GameSelected.SelectedIndex];
            response.ScatterInfos[GameSelected.SelectedIndex] = response.ScatterInfos[response.Choose];
            response.ScatterInfos[response.Choose] = info;
            GameSelected = new GameSelected(response.ScatterInfos, GameSelected.SelectedIndex)
            {
                Type = FeaturedType.FreeSpins
            };
            GameSelected.TotalWin = GameSelected.SelectedInfo.FreeSpinCount;

            // Buttons is indexed by entry, so there must be at least as many buttons as entries.
            for (var i = 0; i < response.ScatterInfos.Count; i++)
            {
                var freespins = Buttons[i].FindById<BitmapTextNode>("freespin_text");
                freespins.TextRenderer.Text = response.ScatterInfos[i].FreeSpinCount.ToString();
            }
        }

        protected override async Task OnButtonSelected(int index)
        {

            // The sequence is base handling, the picked button's win state, a 1000 wait, dimming
            // of the other buttons, a 3000 wait, and then Finished with the rearranged selection.
            await base.OnButtonSelected(index);

            await Buttons[index].PostStateMachineEventAsync("win");

            await GameTimer.Wait(1000);

            for (int i = 0; i < Buttons.Length; i++)
            {
                if (i == index) continue;
                
                Buttons[i].PostStateMachineEvent("dim");
            }
            
            await GameTimer.Wait(3000);
            
            Finished(GameSelected);
        }
    }
}
