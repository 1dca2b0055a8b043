/*
 * Runs the scatter choice popup. After base setup, the buttons stay untouchable until the
 * "welcome" node's "anim" enter action finishes. When a button is chosen, the popup reveals the
 * picked free spin count with a win state and plays the gorilla's "win" after 500 ms. After a
 * further 500 ms it reveals every other choice dimmed, and three seconds later it reports the
 * selection through Finished. Text nodes "text_0", "text_1" and so on pair with buttons by index,
 * as do the entries of ScatterInfos.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V3;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V3;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Scene.Resources.Slot;


namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    [SlotResource("slot/popups/scatter/scene.object")]
    class WildMonkeysScatterPopup : AbstractScatterPopup
    {
        private const int ShowGorillaDelay = 500;
        private const int ShowSelectedItemDuration = 500;
        
        private const string TextPattern = "result";
        private const string TextObjectPattern = "text_{0}";
        private const string TextObjectWinStatePattern = "win_{0}";
        private const string GorillaPattern = "gorilla";
        private const string ItemSoundPattern = "item_sound";

        public WildMonkeysScatterPopup(ContainerNode node) : base(node)
        {
        }

        public override void PostInitialize(ScatterGameRequestAsync scatterGameRequest, ScatterPopupConfigurationDto dto)
        {
            base.PostInitialize(scatterGameRequest, dto);
            SetTouchable(false);
            var animState = Scene.FindById<ControlNode>("welcome").StateMachine.FindStateById("anim");
            // Declared as null first so the lambda can refer to itself and unsubscribe after the
            // first completion, which makes it run only once.
            Action onAnimDone = null;
            onAnimDone = () =>
            {
                SetTouchable(true);
                animState.EnterAction.Done -= onAnimDone;
            };
            animState.EnterAction.Done += onAnimDone;
        }

        protected override async Task OnButtonSelected(int index)
        {
            await base.OnButtonSelected(index);
            // One text node is looked up per button, so both loops below can index text nodes by
            // button index.
            var textObjs = new List<AbstractNode>(Buttons.Length);
            for (int i = 0; i < Buttons.Length; i++)
            {
                textObjs.Add(Scene.FindById<AbstractNode>(string.Format(TextObjectPattern, i)));
            }

            var button = Buttons[index];
            // Every node with id "result" inside the chosen text object receives the selected free
            // spin count.
            SetText(textObjs[index].FindAllById<BitmapTextNode>(TextPattern), GameSelected.SelectedInfo.FreeSpinCount.ToCommaSeparatedString());
            textObjs[index].PostStateMachineEvent(GetTextWinState(GameSelected.SelectedInfo));
            button.PostStateMachineEvent("win");
            Scene.FindById<AbstractNode>(ItemSoundPattern).PostStateMachineEvent("win");
            
            // The gorilla "win" starts 500 ms after the selection. Its event is awaited, so the
            // next 500 ms wait begins only when it completes.
            await GameTimer.Wait(ShowGorillaDelay);
            await Scene.FindById<AbstractNode>(GorillaPattern).PostStateMachineEventAsync("win");
            await GameTimer.Wait(ShowSelectedItemDuration);
            
            for (int i = 0; i < Buttons.Length; i++)
            {
                if (i != index)
                {
                    // Each other choice reads its count from ScatterInfos at the same index as its
                    // button.
                    SetText(textObjs[i].FindAllById<BitmapTextNode>(TextPattern), GameSelected.ScatterInfos[i].FreeSpinCount.ToCommaSeparatedString());
                    Buttons[i].PostStateMachineEvent("dimmed");
                    textObjs[i].PostStateMachineEvent(GetLoseState(GameSelected.ScatterInfos[i]));
                }
            }
            
            // The full result stays on screen for three seconds before Finished hands the
            // selection on.
            await GameTimer.Wait(3000);
            Finished(GameSelected);
        }


        private string GetLoseState(ScatterInfo scatterInfo)
        {
            // Bonus entries use variant 0 and other entries their Id, so Id 2 gives "dimmed_2" and
            // a bonus gives "dimmed_0".
            return $"dimmed_{(scatterInfo.Bonus ? 0 : scatterInfo.Id)}";
        }

        private string GetTextWinState(ScatterInfo selectedInfo)
        {
            // The chosen entry follows the same rule, giving "win_2" for Id 2 or "win_0" for a
            // bonus.
            return string.Format(TextObjectWinStatePattern, selectedInfo.Bonus ? 0 : selectedInfo.Id);
        }

        private void SetText(List<BitmapTextNode> textObjects, string text)
        {
            foreach (var bitmapTextNode in textObjects)
            {
                bitmapTextNode.TextRenderer.Text = text;
            }
        }

        private void SetTouchable(bool isTouchable)
        {
            foreach (var buttonNode in Buttons)
            {
                buttonNode.SetIsTouchable(isTouchable);
            }
        }
    }
}
