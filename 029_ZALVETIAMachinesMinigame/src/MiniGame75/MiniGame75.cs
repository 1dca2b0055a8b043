/*
 * Runs a three-round bonus minigame: a first pick that grants a number of picks, a second round
 * where cards are picked one by one and each win flies to a total panel, and a third pick whose
 * result either returns to round 1 or ends on a finish screen. ConvertResponseToMessage turns each
 * server response into the engine messages for the current round. In round 2, OnRound2ItemClicked
 * queues the card's screen position and index, and the matching response dequeues it to animate
 * the win. A per-frame handler moves the cards through their states and, on restore, replays the
 * saved picks in order. The _isDisposed flag is checked after each await and in each callback, so
 * nothing acts on the engine once Dispose has run.
 */
using Evtero.Utils;
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using MinigameEngine.Core;
using MinigameEngine.Infrastructure.Messaging;
using MinigameEngine.Core.Messaging;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Exceptions;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common;

#endregion

namespace ZALVETIA.Machines.Minigame.MiniGame75
{
    public class MiniGame75 : MiniGamePluginV3<BonusLevelResponse>
    {
        #region -- Constants --

        private const int SKINS_COUNT = 3;

        /// <summary>
        /// Sizes every per-card array and sets the numeric suffixes 0 to 5 that PrepareRound2 uses
        /// to find scene objects by name.
        /// </summary>
        private const int ROUND2_BUTTONS_COUNT = 6;

        /// <summary>
        /// Used both as a state-machine event that resets an object and as the default value of the
        /// round 1 "instructionState".
        /// </summary>
        private const string DEFAULT_STATE = "default";

        #endregion



        #region -- Fields --

        private readonly SceneObject[] _placeholders = new SceneObject[ROUND2_BUTTONS_COUNT];

        private readonly Card[] _cards = new Card[ROUND2_BUTTONS_COUNT];

        private readonly SceneObject[] _winAnimations = new SceneObject[ROUND2_BUTTONS_COUNT];

        private readonly SceneObject[] _winScore = new SceneObject[ROUND2_BUTTONS_COUNT];

        private readonly ActionActivator[] _flyingObjActivator = new ActionActivator[ROUND2_BUTTONS_COUNT];

        /// <summary>
        /// FIFO of (clamped popup position, card index), filled by OnRound2ItemClicked and drained
        /// either by the round 2 response or by RestoreAnimation, so clicks and win animations are
        /// paired in click order.
        /// </summary>
        private readonly Queue<Tuple<Vector2D, int>> _positionsInfo = new Queue<Tuple<Vector2D, int>>();

        private SceneObject _startPlaceholder;

        private SceneObject _totalWinPanel;

        private SceneObject _jester;

        /// <summary>
        /// Half the size of the first win-score popup, used by GetCorrectPosition as the margin a
        /// popup needs from each screen edge.
        /// </summary>
        private Size _winScoreSize;

        /// <summary>
        /// Picks left in round 2. It is set from the round 1 response or from a restore and is
        /// decremented on each click, including replayed ones.
        /// </summary>
        private int _picks;

        /// <summary>
        /// Running total used only while replaying restored picks; it starts below the server
        /// amount and grows back to it.
        /// </summary>
        private long _totalWin;

        private BitmapTextSceneObject _pickTxt;

        private bool _isRestored;

        private bool _isNeedRestoreSelectedItems;

        /// <summary>
        /// Position in _restoredValues of the next saved win to replay.
        /// </summary>
        private int _restoredIndex;

        private List<int> _restoredValues;

        private bool _isDisposed;

        private bool _isRound2Initiliazed;

        #endregion



        #region .ctor

        public MiniGame75(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 75, gameService, startParams, game)
        {
        }

        #endregion



        #region -- Overrides --

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            InitRound1Message(initMessage);
            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        private static void InitRound1Message(IRoundMessage initMessage)
        {
            // A positive total win switches the instruction panel to the "jocker" state; zero or
            // less keeps the default one.
            initMessage.SetValue("instructionState", initMessage.TotalWin > 0 ? "jocker" : DEFAULT_STATE);
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Builds the resume message from a saved session: bonusLevel 0 resumes round 1 and
            // bonusLevel 1 resumes round 2, because the returned round index is bonusLevel + 1.
            var roundMessage = new RoundMessage(MessageResult.RestoreRound);
            roundMessage.TotalWin = (int) bonusMessage.amount;
            _isRestored = true;
            switch (bonusMessage.bonusLevel)
            {
                case 0:
                    InitRound1Message(roundMessage);
                    break;
                case 1:
                    _restoredValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
                    // Picks already made plus the remaining picks, because each replayed pick runs
                    // OnRound2ItemClicked and decrements _picks again; with 2 saved icons and
                    // bonusMaxLevel 3, _picks starts at 5 and is 3 after the replay.
                    _picks = _restoredValues.Count + bonusMessage.bonusMaxLevel;
                    roundMessage.Picks = _picks;
                    for (var i = 0; i < _restoredValues.Count; i++)
                    {
                        // The saved wins are subtracted so the replay can add them back one by
                        // one: amount 500 with saved [100, 150] starts at 250, then shows 350,
                        // then 500.
                        roundMessage.TotalWin -= _restoredValues[i];
                    }
                    _totalWin = roundMessage.TotalWin;
                    // While this is true, user clicks are ignored and the cards are disabled until
                    // every saved pick has been replayed.
                    _isNeedRestoreSelectedItems = _restoredValues.Count > 0;
                    break;
            }

            return new NextRoundMessage((int) bonusMessage.bonusLevel + 1, roundMessage);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            // The message parts are built in separate try blocks with the yield statements outside
            // them, because C# does not allow a yield return inside a try block that has a catch
            // clause; each AnalyticException tag names the branch that failed.
            var totalWin = (int) response.amount;
            var selection = response.userSelection;
            switch (MiniGameEngine.CurrentRoundIndex)
            {
                case 1:
                    #region -- Round 1 --
                    IRoundMessage roundMessage;
                    try
                    {
                        // The icon at the selected index is the number of picks awarded for round
                        // 2.
                        var picks = (int)response.icons[selection];
                        _picks = picks;
                        roundMessage = GetRoundMessage(totalWin, 0, picks, response.userSelection);
                        roundMessage.Result = MessageResult.SelectResult;
                        roundMessage.AllValues = response.icons.Cast<object>();
                    }
                    catch (Exception e)
                    {
                        throw new AnalyticException($"Exception: ConvertResponceToMessage:case:1-1;\n Message:{e.Message};\n StackTrace:{e.StackTrace};Responce:{response}");
                    }
                    yield return roundMessage;
                    NextRoundMessage nextRoundMessage;
                    try
                    {
                        var msg = new RoundMessage(MessageResult.RestoreRound) { Picks = _picks, TotalWin = totalWin, SelectedValue = selection };
                        // Once round 1 ends, CurrentRoundOnOnEnded sends StartUserSelect so the
                        // player can pick in round 2.
                        MiniGameEngine.CurrentRound.OnEnded += CurrentRoundOnOnEnded;
                        nextRoundMessage = new NextRoundMessage(2, msg);
                    }
                    catch (Exception e)
                    {
                        throw new AnalyticException($"Exception: ConvertResponceToMessage:case:1-2;\n Message:{e.Message};\n StackTrace:{e.StackTrace};Responce:{response}");
                    }
                    yield return nextRoundMessage;
                    break;
                #endregion
                case 2:
                    #region -- Round 2 --
                    try
                    {
                        // Takes the position and index queued by the click that caused this
                        // response; the two are paired only because responses come back in click
                        // order.
                        var positionInfo = _positionsInfo.Dequeue();
                        // The click has already decremented _picks, so this is the last win when
                        // no picks remain and no other click is still waiting for its response.
                        var isLast = _picks == 0 && _positionsInfo.Count == 0;
                        Round2WinAnimation(isLast, totalWin, (int) response.levelAmount, positionInfo.Item2, positionInfo.Item1);
                    }
                    catch (Exception e)
                    {
                        throw new AnalyticException($"Exception: ConvertResponceToMessage:case:2;\n Message:{e.Message};\n StackTrace:{e.StackTrace};Responce:{response}");
                    }
                    yield return new RoundMessage(MessageResult.FinishRound);
                    break;
                #endregion
                case 3:
                    #region -- Round 3 --
                    IRoundMessage round3Message = null;
                    try
                    {
                        round3Message = GetRoundMessage(totalWin, 0, 0, selection);
                        // Lists the states of every unselected item, skipping the chosen one:
                        // values [0, 50, 0] with selection 1 give ["dim_lose", "dim_lose"].
                        round3Message.States = response.values.Where((t, i) => i != selection).Select(t => t > 0 ? "dim_win" : "dim_lose").ToList();
                    }
                    catch (Exception e)
                    {
                        throw new AnalyticException($"Exception: ConvertResponceToMessage:case:3;\n Message:{e.Message};\n StackTrace:{e.StackTrace};Responce:{response}");
                    }
                    if (BonusGameState == BonusState.BonusFail)
                    {
                        round3Message.Result = MessageResult.SelectFailResult;
                        yield return round3Message;
                        NextRoundMessage finishRoundMessage;
                        try
                        {
                            // A failed pick goes on to round 4 with the finish message, which
                            // carries the formatted total win.
                            finishRoundMessage = new NextRoundMessage(4, GetFinishMessage(response));
                        }
                        catch (Exception e)
                        {
                            throw new AnalyticException($"Exception: ConvertResponceToMessage:case:3-1;\n Message:{e.Message};\n StackTrace:{e.StackTrace};Responce:{response}");
                        }
                        yield return finishRoundMessage;
                    }
                    else
                    {
                        round3Message.Result = MessageResult.SelectResult;
                        yield return round3Message;

                        RoundMessage restoreMessage;
                        try
                        {
                            // A successful pick loops back to round 1, with its instruction state
                            // set from the new total.
                            restoreMessage = new RoundMessage(MessageResult.RestoreRound);
                            restoreMessage.TotalWin = totalWin;
                            InitRound1Message(restoreMessage);
                        }
                        catch (Exception e)
                        {
                            throw new AnalyticException($"Exception: ConvertResponceToMessage:case:3-3;\n Message:{e.Message};\n StackTrace:{e.StackTrace};Responce:{response}");
                        }
                        yield return new NextRoundMessage(1, restoreMessage);
                    }

                    break;
                    #endregion
            }
        }


        protected override void OnRoundLoaded(object sender, EventArgs e)
        {
            base.OnRoundLoaded(sender, e);
            if (MiniGameEngine.CurrentRoundIndex == 2)
            {
                PrepareRound2();
            }
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            // A restored session that resumes in round 2 or 3 needs an explicit StartUserSelect
            // once the round context arrives; clearing _isRestored limits this to the first such
            // event.
            if (MiniGameEngine.CurrentRoundIndex == 3 || MiniGameEngine.CurrentRoundIndex == 2)
            {
                if (_isRestored && e.RoundContext.Result == MessageResult.RoundContext)
                {
                    _isRestored = false;
                    MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.StartUserSelect));
                }
            }
        }

        public override void Start()
        {
            if (MiniGameEngine.CurrentRoundIndex == 2)
            {
                PrepareRound2();
                // During a restore the cards stay untouchable, so only the replay in
                // RestoreAnimation can select them.
                if (_isNeedRestoreSelectedItems)
                {
                    foreach (var card in _cards)
                    {
                        card.Button.IsTouchable = false;
                    }
                }
            }
            // The frame handler is added in Start for every round and guards itself against
            // running outside an initialized round 2; Stop removes it.
            MiniGameEngine.CurrentRound.Scene.Game.FramePulse.FramePulsate += OnRound2FramePulsate;
            base.Start();
        }

        public override void Stop()
        {
            MiniGameEngine.CurrentRound.Scene.Game.FramePulse.FramePulsate -= OnRound2FramePulsate;
            base.Stop();
        }

        #endregion



        #region -- Other Methods --

        /// <summary>
        /// Looks up the round 2 scene objects by name and wraps each card button in a new Card. A
        /// call replaces whatever the arrays held before, and _isRound2Initiliazed lets the frame
        /// handler run afterwards.
        /// </summary>
        private void PrepareRound2()
        {
            var scene = MiniGameEngine.CurrentRound.Scene;
            for (var i = 0; i < ROUND2_BUTTONS_COUNT; i++)
            {
                _placeholders[i] = scene.BfSearch<SceneObject>($"placeholder_{i}");
                _winAnimations[i] = scene.BfSearch<SceneObject>($"win_animation_{i}");
                _winScore[i] = scene.BfSearch<SceneObject>($"win_score_{i}");
                var button = scene.BfSearch<AbstractButton>($"card_{i}");
                _cards[i] = new Card(button);
                _flyingObjActivator[i] = new ActionActivator(scene.Game.FramePulse, null);
            }
            _winScoreSize = new Size(_winScore[0].Size.Width/2, _winScore[0].Size.Height/2);
            _jester = scene.BfSearch<SceneObject>("jester");
            _totalWinPanel = scene.BfSearch<SceneObject>("win_score_move");
            _startPlaceholder = scene.BfSearch<SceneObject>("start_cards_placeholder");
            _pickTxt = scene.BfSearch<BitmapTextSceneObject>("picks");
            _isRound2Initiliazed = true;
        }

        /// <summary>
        /// Removes itself on its first call, so each subscription starts user selection only once,
        /// and does nothing after disposal.
        /// </summary>
        private void CurrentRoundOnOnEnded(object sender, EventArgs eventArgs)
        {
            if (MiniGameEngine != null && MiniGameEngine.CurrentRound != null && !_isDisposed)
            {
                MiniGameEngine.CurrentRound.OnEnded -= CurrentRoundOnOnEnded;
                MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.StartUserSelect));
            }
        }

        /// <summary>
        /// Applies a round 2 pick on screen: it updates the picks counter, queues the clamped popup
        /// position and the card index for the win animation, hides the card and shows that slot's
        /// win animation with the same skin as the card.
        /// </summary>
        private void OnRound2ItemClicked(Card card, int index)
        {
            var cardObject = card.Button;
            _picks--;
            _pickTxt.TextRenderer.Number = _picks;
            var pos = GetCorrectPosition(cardObject);
            _positionsInfo.Enqueue(new Tuple<Vector2D, int>(pos, index));
            cardObject.PostStateMachineEvent("hide");
            var anim = _winAnimations[index];
            anim.BfSearch<SceneObject>("skins").PostStateMachineEvent(card.Skins.GetActiveStateId());
            anim.PostStateMachineEvent(DEFAULT_STATE);
            anim.PostStateMachineEvent("show");
        }

        private Vector2D GetCorrectPosition(SceneObject sceneObject)
        {
            var position = sceneObject.TransformModel.WorldTransform.Position;
            var cs = Utils.CoordinateSystem;
            // The position is clamped so that half the win-score size fits inside the screen
            // before the score popup is placed there. The left and top checks compare against the
            // edge plus the half size, so they fire when the card lies within that
            // margin.
            if (position.X + _winScoreSize.Width > cs.Right())
            {
                position.X = cs.Right() - _winScoreSize.Width;
            }
            if (cs.Left + _winScoreSize.Width > position.X)
            {
                position.X = cs.Left + _winScoreSize.Width;
            }

            if (position.Y + _winScoreSize.Height > cs.Bottom())
            {
                position.Y = cs.Bottom() - _winScoreSize.Height;
            }
            if (cs.Top + _winScoreSize.Height > position.Y)
            {
                position.Y = cs.Top + _winScoreSize.Height;
            }
            return position;
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            if (MiniGameEngine.CurrentRoundIndex == 2)
            {
                // While saved picks are being replayed, clicks are dropped before the base call,
                // so they create no new selection.
                if (_isNeedRestoreSelectedItems)
                {
                    return;
                }
                OnRound2ItemClicked(_cards[e.Index], e.Index);
            }
            base.OnUserSelection(sender, e);
        }

        /// <summary>
        /// Advances each card's state every frame. With no picks left, the jester goes static,
        /// every button is disabled and cards that reach the start placeholder are deactivated.
        /// Otherwise, a card entering the start placeholder becomes Start with a random skin and
        /// the "up" event.
        /// </summary>
        private void OnRound2FramePulsate(float gameTime)
        {
            if (MiniGameEngine == null || MiniGameEngine.CurrentRoundIndex != 2 || !_isRound2Initiliazed || _isDisposed)
            {
                return;
            }
            for (var i = 0; i < _cards.Length; i++)
            {
                var card = _cards[i];
                if (card != null)
                {
                    var button = card.Button;
                    if (_picks <= 0)
                    {
                        if (_jester.GetActiveStateId() != "static")
                        {
                            _jester.PostStateMachineEvent("static");
                        }
                        button.IsTouchable = false;
                        if (card.Button.Active && IsPoint(_startPlaceholder, button))
                        {
                            card.SetActive(false);
                        }
                    }
                    else
                    {
                        // Restored cards are skipped here, and a Start card is not reset until it
                        // has left the screen and become NotVisible, after which re-entering the
                        // placeholder gives it a new skin.
                        if (card.State != CardState.Restored && card.State != CardState.Start)
                        {
                            if (IsPoint(_startPlaceholder, button))
                            {
                                card.State = CardState.Start;
                                card.Skins.PostStateMachineEvent($"card_{StaticRandom.Instance.Next(0, 3)}");
                                button.PostStateMachineEvent("up");
                                if (_isNeedRestoreSelectedItems)
                                {
                                    button.IsTouchable = false;
                                }
                                else
                                {
                                    button.IsTouchable = true;
                                    // In normal play a card that has just started needs no more
                                    // checks this frame; during a restore it falls through so
                                    // RestoreAnimation can test it at once.
                                    continue;
                                }
                            }
                        }
                        if (_isNeedRestoreSelectedItems)
                        {
                            RestoreAnimation(card, i);
                        }
                        else
                        {
                            var position = button.TransformModel.WorldTransform.Position;
                            if (card.State != CardState.NotVisible)
                            {
                                // A card is NotVisible only once its world position is outside the
                                // screen bounds on either axis; a card on screen keeps its state.
                                if (Utils.CoordinateSystem.Left <= position.X && position.X <= Utils.CoordinateSystem.Right() && Utils.CoordinateSystem.Top <= position.Y && position.Y <= Utils.CoordinateSystem.Bottom())
                                {
                                    continue;
                                }
                                card.State = CardState.NotVisible;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replays one saved pick when the card reaches its own placeholder: it marks the card
        /// Restored, simulates the click, adds the next saved value to the running total and plays
        /// that card's win animation. The animation is never the last one, so the round continues
        /// afterwards.
        /// </summary>
        private void RestoreAnimation(Card card, int index)
        {
            var button = card.Button;
            if (card.State != CardState.Restored)
            {
                if (IsPoint(_placeholders[index], button))
                {
                    card.State = CardState.Restored;
                    OnRound2ItemClicked(card, index);
                    // Saved values are used in the order cards reach their placeholders, not by
                    // card index.
                    var value = _restoredValues[_restoredIndex++];
                    _totalWin += value;
                    // Dequeues the entry that the simulated click just queued, so the popup uses
                    // this card's clamped position.
                    var positionInfo = _positionsInfo.Dequeue();
                    Round2WinAnimation(false, _totalWin, value, index, positionInfo.Item1);
                    if (_restoredIndex >= _restoredValues.Count)
                    {
                        // After the last saved value, normal input is enabled again.
                        _isNeedRestoreSelectedItems = false;
                    }
                }
            }
        }

        /// <summary>
        /// Strict containment test that treats the placeholder's position as its top-left corner:
        /// with a placeholder at (100, 200) of size 50x40, the point (120, 230) is inside and (100,
        /// 230) is not.
        /// </summary>
        private bool IsPoint(SceneObject placeholder, SceneObject item)
        {
            var p = item.TransformModel.WorldTransform.Position;
            var rp = placeholder.TransformModel.WorldTransform.Position;
            var s = placeholder.Size;
            return p.X > rp.X && p.Y > rp.Y && p.X < rp.X + s.Width && p.Y < rp.Y + s.Height;
        }

        /// <summary>
        /// Places the popup, shows the pick's win and flies it to the total panel, where the new
        /// total blinks. The method is async void, so callers continue at once, and each await is
        /// followed by a disposal check. On the last pick it stops all fly actions and the round,
        /// then sends FinishedRound and the round 3 message.
        /// </summary>
        private async void Round2WinAnimation(bool isLast, long totalWin, int levelAmount, int index, Vector2D position)
        {
            var animationItem = _winScore[index];
            animationItem.TransformModel.Position = position;
            ChangeText(animationItem, levelAmount);
            await animationItem.PostStateMachineEventAsync("show");
            if (_isDisposed)
            {
                return;
            }

            // Linear interpolation over 2250 ms: with a = 0, b = 100 and c = 0.5, the function
            // returns 50.
            var flyAction = new Evtero.Actions.Interval.MoveToObject(animationItem, _totalWinPanel) { DurationInMilliseconds = 2250 }.WithInterpolateFunction((a, b, c) => a + (b - a)*c);
            // The one-shot handlers switch the popup to "move" when the flight begins and, when it
            // ends, reset the popup, update and blink the total panel.
            EventUtils.SubscribeFireOnceEvent(a => flyAction.Beginning += a, a => flyAction.Beginning -= a, () => animationItem.PostStateMachineEvent("move"));
            EventUtils.SubscribeFireOnceEvent(a => flyAction.Done += a, a => flyAction.Done -= a, async () =>
            {
                if (_isDisposed)
                {
                    return;
                }
                animationItem.PostStateMachineEvent(DEFAULT_STATE);
                ChangeText(_totalWinPanel, totalWin);
                _totalWinPanel.PostStateMachineEvent(DEFAULT_STATE);
                await _totalWinPanel.PostStateMachineEventAsync("blink");
                if (_isDisposed)
                {
                    return;
                }
                if (isLast)
                {
                    foreach (var flyingActivator in _flyingObjActivator)
                    {
                        flyingActivator.Stop();
                    }
                    MiniGameEngine.CurrentRound.Stop(true);
                    _isRound2Initiliazed = false;
                    MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.FinishedRound));
                    RoundMessage round3Message = new RoundMessage(MessageResult.FinishRound);
                    round3Message.TotalWin = totalWin;
                    // The round end handler sends StartUserSelect once round 3 is reached.
                    MiniGameEngine.CurrentRound.OnEnded += CurrentRoundOnOnEnded;
                    MiniGameEngine.ProceedMessage(new NextRoundMessage(3, round3Message));
                }
            });
            // Each card slot has its own activator, so a new flight for a slot replaces that
            // slot's action, while flights of different cards run in parallel.
            var activator = _flyingObjActivator[index];
            activator.Action = flyAction;
            activator.Start();
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            var roundMessage = base.GetFinishMessage(response, formula);
            // Adds the server's total win, formatted with commas, for the finish screen.
            roundMessage.SetValue("totalWin", response.totalWin.ToCommaSeparatedString());
            return roundMessage;
        }

        public override void Dispose()
        {
            // The flag is set before the base disposal, so pending animation callbacks and frame
            // events see it and stop.
            _isDisposed = true;
            base.Dispose();
        }

        /// <summary>
        /// Writes the comma-formatted value into each BitmapTextSceneObject that FindByType returns
        /// for the object, so a panel with several text layers shows the same number in all of
        /// them.
        /// </summary>
        private static void ChangeText(SceneObject obj, long value)
        {
            var text = value.ToCommaSeparatedString();
            foreach (var textUi in obj.FindByType<BitmapTextSceneObject>())
            {
                textUi.TextRenderer.Text = text;
            }
        }

        #endregion
    }
}
