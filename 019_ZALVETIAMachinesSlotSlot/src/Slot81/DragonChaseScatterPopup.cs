/*
 * Plays the reveal at the end of the scatter game selector. The picked button shows its prize
 * first, then the other buttons are revealed dimmed, and the start button appears last.
 * ShowFinalAnimation runs the whole sequence with timed waits. GetSkin maps each ScatterInfo to
 * the state-machine event that chooses the prize graphic on a button's win_mc node.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using Evtero;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal class DragonChaseScatterPopup : ScatterGameSelectorPopup
    {
        private const string SkinsPattern = "win_mc";
        private const string TextPattern = "win_text";
        /// <summary>
        /// These are pauses in milliseconds passed to GameTimer.Wait: 2000 after the picked button
        /// is revealed and 3000 after the rest, before the start button is shown.
        /// </summary>
        private const int ShowUnselectedItemDuration = 3000;
        private const int ShowSelectedItemDuration = 2000;

        public DragonChaseScatterPopup(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// This completes at once, so no animation plays for the pressed button itself; its reveal
        /// happens in ShowFinalAnimation.
        /// </summary>
        protected override Task AnimateSelectedButton()
        {
            return Task.CompletedTask;
        }
        
        public override async void ShowFinalAnimation(GameSelected gameSelected)
        {
            var selectedItemSkin = GetSkin(gameSelected.SelectedInfo);
            var selectedButton = Buttons[SelectedButtonId];
            var node = selectedButton.FindById<AbstractNode>(SkinsPattern);
            node.PostStateMachineEvent(selectedItemSkin);
            var textRenderer = selectedButton.FindById<BitmapTextNode>(TextPattern);
            textRenderer.TextRenderer.Text = gameSelected.SelectedInfo.FreeSpinCount.ToCommaSeparatedString();
            selectedButton.PostStateMachineEvent("win");
            await GameTimer.Wait(ShowSelectedItemDuration);

            // Buttons and ScatterInfos share indices, so ScatterInfos needs at least as many
            // entries as there are buttons.
            for (var i = 0; i < Buttons.Length; i++)
            {
                if (i == SelectedButtonId)
                    continue;

                var skin = GetSkin(gameSelected.ScatterInfos[i]);
                var button = Buttons[i];
                var nodeBtn = button.FindById<AbstractNode>(SkinsPattern);
                nodeBtn.PostStateMachineEvent(skin);
                var textRendererBtn = button.FindById<BitmapTextNode>(TextPattern);
                textRendererBtn.TextRenderer.Text = gameSelected.ScatterInfos[i].FreeSpinCount.ToCommaSeparatedString();
                button.PostStateMachineEvent("dim");
            }
            await GameTimer.Wait(ShowUnselectedItemDuration);
            
            StartButton.PostStateMachineEvent("show");
        }

        /// <summary>
        /// A bonus entry takes priority over the free-spin mode; otherwise a Double mode for this
        /// Id and FreeSpinCount gives double_fs, and any other mode gives fs.
        /// </summary>
        private static string GetSkin(ScatterInfo info)
        {
            if (info.Bonus)
                return $"bonus";

            var dragonsUtils = DragonChaseUtils.Create();
            var type = dragonsUtils.GetFreeSpinsMode(info.Id, info.FreeSpinCount);
            return type == DragonsFreeSpinsMode.Double ? $"double_fs" : $"fs";
        }
    }
}
