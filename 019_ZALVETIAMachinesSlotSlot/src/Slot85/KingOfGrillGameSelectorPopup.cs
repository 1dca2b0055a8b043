/*
 * Runs the scatter pick popup. After the base class builds the buttons, each button index is tied
 * to its skin, its scene text group and that group's win and lose texts, and the idle character's
 * cycle and repeat states pick a random sound each time they begin. On a pick, the chosen item
 * reveals its result and total win; after a pause every other item shows its own outcome and is
 * dimmed; after a second pause the popup finishes for a base game result or shows the start
 * button.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V3;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    [SlotResource("slot/popups/scatter/scene.object")]
    internal class KingOfGrillGameSelectorPopup : AbstractScatterPopup
    {
        private const string ItemState = "win_{0}";
        private const string TextItem = "text";

        private AbstractNode[] _skins;
        private AbstractNode[] _loseTexts;
        private AbstractNode[] _winTexts;
        private AbstractNode[] _additionObjects;
        private ControlNode _hank;
        private AbstractNode _hankSound;
        private AbstractIntervalAction _cylcleAction1;
        private AbstractIntervalAction _cylcleAction2;
        private readonly System.Random _random = new System.Random();

        public KingOfGrillGameSelectorPopup(ContainerNode node) : base(node)
        {
        }

        public override void PostInitialize(ScatterGameRequestAsync scatterGameRequest, ScatterPopupConfigurationDto dto)
        {
            // The arrays are sized from the configuration before the base call, and the loop below
            // indexes them by Buttons position, so Buttons must not outnumber dto.ButtonCount.
            _skins = new AbstractNode[dto.ButtonCount];
            _loseTexts = new AbstractNode[dto.ButtonCount];
            _winTexts = new AbstractNode[dto.ButtonCount];
            _additionObjects = new AbstractNode[dto.ButtonCount];
            base.PostInitialize(scatterGameRequest, dto);
            for (var i = 0; i < Buttons.Length; ++i)
            {
                _skins[i] = Buttons[i].FindById<AbstractNode>("win_item");
                // Text groups are looked up by the suffix i in the whole scene, not inside the
                // button.
                _additionObjects[i] = Scene.FindById<AbstractNode>("text_" + i);
                _loseTexts[i] = _additionObjects[i].FindById<AbstractNode>("lose_text");
                _winTexts[i] = _additionObjects[i].FindById<AbstractNode>("win_text");
            }
            _hank = Scene.FindById<ControlNode>("hank");
            _hankSound = Scene.FindById<AbstractNode>("hank_soundMC");
            _cylcleAction1 = _hank.StateMachine.FindStateById<Evtero.Fsm.AbstractState>("cycle").EnterAction as AbstractIntervalAction;
            _cylcleAction2 = _hank.StateMachine.FindStateById<Evtero.Fsm.AbstractState>("repeat").EnterAction as AbstractIntervalAction;
            // Both looping states share one handler, so each pass of either state picks a fresh
            // sound.
            _cylcleAction1.Beginning += CylcleActionOnBeginning;
            _cylcleAction2.Beginning += CylcleActionOnBeginning;
        }

        private void CylcleActionOnBeginning()
        {
            _hankSound.PostStateMachineEvent("off");
            // Next(0, 2) returns 0 or 1, so each variant is picked about half the time.
            _hankSound.PostStateMachineEvent(_random.Next(0, 2) > 0 ?"cycle_1" : "cycle_2");
        }

        protected override async Task OnButtonSelected(int index)
        {
            await base.OnButtonSelected(index);
            // Unhooked so the random idle sounds stop being chosen once the win reaction plays.
            _cylcleAction1.Beginning -= CylcleActionOnBeginning;
            _cylcleAction2.Beginning -= CylcleActionOnBeginning;
            // The state name embeds the picked scatter's Id, e.g. Id 3 gives win_3, for both the
            // skin and its win text.
            _skins[index].PostStateMachineEvent(string.Format(ItemState, GameSelected.ScatterInfos[index].Id));
            _winTexts[index].PostStateMachineEvent(string.Format(ItemState, GameSelected.ScatterInfos[index].Id));
            SetTotalWin(_winTexts[index], (long)GameSelected.TotalWin);
            Buttons[index].PostStateMachineEvent("win");
            _additionObjects[index].PostStateMachineEvent("win");
            _hank.PostStateMachineEvent("win");
            _hankSound.PostStateMachineEvent("win");
            await GameTimer.Wait(2000, null);
            for (var i = 0; i < Buttons.Length; ++i)
            {
                if (i == index)
                {
                    continue;
                }

                var id = GameSelected.ScatterInfos[i].Id;
                var scatterInfo = GameSelected.ScatterInfos[i];
                //skins
                _skins[i].PostStateMachineEvent(string.Format(ItemState, id));
                _loseTexts[i].PostStateMachineEvent(string.Format(ItemState, id));
                // Shows the free spin count when there is one, otherwise the bet multiplier times
                // TotalBet, e.g. multiplier 5 with a bet of 200 shows 1000.
                SetTotalWin(_loseTexts[i], scatterInfo.FreeSpinCount > 0 ? scatterInfo.FreeSpinCount : scatterInfo.BetMultiplier * TotalBet);
                //buttons
                Buttons[i].PostStateMachineEvent("dimmed");
                _additionObjects[i].PostStateMachineEvent("dimmed");
            }
            await GameTimer.Wait(3000, null);
            // A base game outcome closes the popup at once; other feature types show the start
            // button instead.
            if (GameSelected.Type == FeaturedType.BaseGame)
            {
                Finished(GameSelected);
            }
            else
            {
                StartButton.PostStateMachineEvent("show");
            }
        }

        /// <summary>
        /// Picks a format by size: below one million the full value; below one hundred million the
        /// value divided by 1000 and truncated, with a K suffix; anything larger goes through
        /// ToShortenedString.
        /// </summary>
        private static void SetTotalWin(AbstractNode item, long totalWin)
        {
            var totalWinText = item.BfSearch<BitmapTextNode>(TextItem);
            if (totalWin < System.Math.Pow(10, 6))//million
                totalWinText.TextRenderer.Text = totalWin.ToCommaSeparatedString();
            else if (totalWin < System.Math.Pow(10, 8)) //hundred millions
            {
                // Multiplying by 10^-3 and casting truncates, e.g. 12,345,678 becomes 12345 before
                // the K is appended.
                totalWin = (long)(totalWin * System.Math.Pow(10, -3));
                totalWinText.TextRenderer.Text = totalWin.ToCommaSeparatedString() + "K";
            }
            else
                totalWinText.TextRenderer.Text = totalWin.ToShortenedString();
        }
    }
}
