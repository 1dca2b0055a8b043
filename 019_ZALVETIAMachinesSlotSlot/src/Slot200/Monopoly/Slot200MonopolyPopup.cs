/*
 * Board popup loaded from the scene resource. Init must be called after creation: it finds the
 * nodes, wires the dice or the close button depending on whether a step is available, places the
 * cursor on the start field and writes prize labels on the coin and quest fields. A dice click
 * raises Drop once. The owner answers with NextMove, which rolls the dice, steps the cursor field
 * by field with wraparound after field 15, plays the win animation, waits and raises Win.
 * ClosePopup completes ShowCompletionSource, and the two win-popup methods add a child popup and
 * wait until it is closed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Utils;
using Evtero.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly
{
    [SlotResource("slot/popups/monopoly/scene.object")]
    public class Slot200MonopolyPopup : PopupV3Layout<Evtero.Unit>
    {
        /// <summary>
        /// Milliseconds the win animation plays before Win is raised.
        /// </summary>
        private const int WinAnimationDelay = 3000;
        public TaskCompletionSource<bool> ShowCompletionSource { get; }
        public event Action Drop;
        public event Action Win;

        /// <summary>
        /// Highest field index, matching the request helper's 16-field board.
        /// </summary>
        const int MaxPos = 15;
        
        private ButtonNode _closeBtn;
        private ButtonNode _dropBtn;
        private Dice _dice;
        private AbstractNode _player;
        private AbstractNode _playerMovement;
        private AbstractNode _field;
        private AbstractNode _wins;
        private ControlNode _darkening;

        private MachineEnvironment _machineEnvironment;
        private GameStateMachine<SpinResponse> _gameStateMachine;

        public Slot200MonopolyPopup(ContainerNode node) : base(node)
        {
            ShowCompletionSource = new TaskCompletionSource<bool>();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            FindByType<BoundsLayoutElementNode>()
                .ForEach(x => x.LayoutElement.MinimumFromPreffered = false);
        }

        public void Init(MachineEnvironment machineEnvironment, int startPos, bool playMonopoly)
        {
            _machineEnvironment = machineEnvironment;
            _gameStateMachine = machineEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();

            Initialize();
            
            _darkening = FindById<ControlNode>("darkening");
            _closeBtn = FindById<ButtonNode>("close_btn");
            _dropBtn = FindById<ButtonNode>("dice_btn");
            _dice = new Dice(FindById<AbstractNode>("dice_roll"));
            _playerMovement = FindById<AbstractNode>("cursor_movement");
            _player = FindById<AbstractNode>("cursor");
            _wins = FindById<AbstractNode>("win_anims");
            _field = FindById<AbstractNode>("game_field");
            
            // Fields are named field_0 to field_15, one for each zero-based position.
            var currentFieldButon = _field.FindById<AbstractNode>($"field_{startPos}");
            
            // With a step available only the dice button works and close is disabled; otherwise
            // only close works and the darkening is switched off.
            if (playMonopoly)
            {
                _dropBtn.Clicked += DropClick;
                _closeBtn.StateMachine.SendEvent(new ParamEvent<string>("dis"));
            }
            else
            {
                _closeBtn.Clicked += ClosePopup;
                _dropBtn.StateMachine.SendEvent(new ParamEvent<string>("empty"));
                
                _darkening.StateMachine.SendEvent(new ParamEvent<string>("off"));
            }
            
            _player.TransformModel.Position = currentFieldButon.TransformModel.Position;

            InitCoinsPrizes();
        }

        private void InitCoinsPrizes()
        {
            // Same source as the helper's field list, the first book page, so label index i
            // belongs to field_i.
            var bookFeature = _machineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse.GetBookFeature();
            var boardMessages = bookFeature.pages[0].boardGameMessage;
            var quests = _gameStateMachine.MakeRequest.CurrentResponse.GetQuestFeature();
            
            for (var i = 0; i < boardMessages.Count; i++)
            {
                switch (boardMessages[i].PrizeType)
                {
                    case "COINS_MULTIPLIER":
                        // For example, a prize value of 2 with a total feature value of 1000 shows
                        // 2000 in shortened form.
                        var coinsValue = boardMessages[i].PrizeValue * _machineEnvironment.BetManager.TotalFeatureValue;
                        SetPrizeValue(i, coinsValue.ToShortenedString(3,1));
                        break;
                    case "QUEST":
                        // Single throws unless exactly one quest in the current response has this
                        // prize id.
                        var questValue = quests.Single(x => x.Id == (int) boardMessages[i].PrizeValue);
                        // For example, a balance of 5, a total feature value of 100 and a prize
                        // pool of 300 give 800 coins.
                        var coins = questValue.Balance * _machineEnvironment.BetManager.TotalFeatureValue +
                                    questValue.PrizePool;
                        SetPrizeValue(i, coins.ToCommaSeparatedString());
                        break;
                }
            }
        }
        
        private void SetPrizeValue(int index, string coins)
        {
            var currentFieldButon = _field.FindById<AbstractNode>($"field_{index}");
            currentFieldButon.FindById<BitmapTextNode>("prize_pool").TextRenderer.Text = coins;
        }
        
        private void DropClick()
        {
            _darkening.StateMachine.SendEvent(new ParamEvent<string>("off"));
            // Unsubscribed and disabled at once, so one click raises Drop only one time.
            _dropBtn.Clicked -= DropClick;
            _dropBtn.PostStateMachineEventAsync("dis");
            Drop();
        }

        public async void NextMove(int diceValue, int currentFieldId)
        {
            await _dice.Drop(diceValue);
            var step = 0;
            var targetStep = diceValue;

            _player.PostStateMachineEvent("move");

            // Plays move_k from the start field onward. With start 13 and dice 5, it plays
            // move_13, 14 and 15; step 16 then resets the counters with targetStep 2, and the
            // loop's own increment plays move_0 and move_1, five moves in all.
            for (var i = 0; i < targetStep; i++)
            {
                step = i  + currentFieldId;

                if (step > MaxPos)
                {
                    targetStep = currentFieldId + diceValue - MaxPos - 1;
                    i = 0;
                    step = 0;
                    currentFieldId = 0;
                }

                await _playerMovement.PostStateMachineEventAsync($"move_{step}");
            }

            _player.PostStateMachineEvent("win");
            
            // The landed field is the last step plus one, with 15 wrapping to 0. In the trace
            // above, the last step 1 gives field 2, as the helper computes.
            if (step != MaxPos)
            {
                step += 1;
            }
            else
            {
                step = 0;
            }
            
            _field.FindById<AbstractNode>($"field_{step}").PostStateMachineEvent("win");
            _wins.FindById<AbstractNode>($"win_{step}").PostStateMachineEvent("anim");
            
            await Task.Delay(WinAnimationDelay);
            Win();
        }

        public void ClosePopup()
        {
            // Both handlers are removed because either one may be wired, depending on Init.
            // Completing the task ends the owner's await, which disposes this popup.
            _closeBtn.Clicked -= ClosePopup;
            _dropBtn.Clicked -= DropClick;
            ShowCompletionSource.TrySetResult(false);
        }

        public async Task ShowCoinsPopup(long winAmount)
        {
            using (var popup = await _machineEnvironment.SlotUiControlFactory.CreateAndInitializeAsync<MonopolyCoinsWinPopup>())
            {
                // PostInitialize must come before SetPrize, because it finds the text node that
                // SetPrize writes.
                popup.PostInitialize();
                popup.SetPrize(winAmount);
                // Placed under this popup's root; the using block disposes it after its close
                // button completes the task.
                Root.AddChild(popup);
                await popup.ShowCompletionSource.Task;
            }
        }
        
        public async Task ShowQuestPopup(int monsterId, long winAmount)
        {
            using (var popup = await _machineEnvironment.SlotUiControlFactory.CreateAndInitializeAsync<MonopolyMonsterWinPopup>())
            {
                popup.PostInitialize();
                popup.SetPrize(winAmount);
                popup.SetMonster(monsterId);
                Root.AddChild(popup);
                await popup.ShowCompletionSource.Task;
            }
        }
    }
}
