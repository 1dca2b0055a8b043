/*
 * Plays the pick round entered from the lobby. Items start untouchable, and each pick becomes a
 * win, special-win or fail state worked out from the response; fails are counted and sent to the
 * fail object. Server amounts are divided by the multiplier taken in Create before they are shown,
 * so Create must run before any animation. Restore replays earlier picks. StartFinishAntimation
 * plays the last pick, then reveals the unpicked items dimmed, and calls
 * OnFinishAnimationCompleted when the first of them enters a state.
 */
#region using17^
using System;
using System.Linq;
using Evtero.Content;
using Evtero.Fsm;
using Evtero.Tools;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using SM = ZALVETIA.Machines;
#endregion 17$

namespace ZALVETIA.Machines.Minigame.MiniGame13
{
    /// <summary>
    /// Pairs a lobby item index with a result action name. It has no equality override, so two
    /// instances with equal values are different keys.
    /// </summary>
    public class RoundItemActionKey
    {
        #region private fields18^
        public int Id { get; set; }
        public string ActionKey { get; set; }
        #endregion 18$
    }
    public class ZombiRound : RoundWithFail
    {
        #region fields/properties19^
        /// <summary>
        /// Set from response.multiplayer in Create. Every displayed amount is divided by it, so it
        /// must be non-zero before any text is written.
        /// </summary>
        private int m_roundMultyplayer;

        public int Multiplayer
        {
            get { return m_roundMultyplayer; }
        }
        #endregion 19$
        #region ctor20^
        public ZombiRound(SlotsGame game, string path, XmlNode config, int roundId)
            : base (game, path, config)
        {
            RoundId = roundId;
        }
        #endregion 20$
        #region methods21^
        public override void Create(IContentManager contentManager, BonusLevelResponse response,
            ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            // The int cast drops any fraction of response.multiplayer.
            m_roundMultyplayer = (int)response.multiplayer;
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            var lastItem = GetItemByIndex(selection);
            // The reveal starts when the last picked item enters a state.
            lastItem.OnStateEntered += (sender, args) =>
            {
                var isLastSelectionCompleted = false;
                for (int i = 0; i < m_items.Count; i++)
                {
                    if (!m_selectedItemIndexes.Contains(i))
                    {
                        // Only the first unpicked item listens for completion, so the finish
                        // follows that item's dimmed state.
                        if(!isLastSelectionCompleted)
                        {
                            GetItemByIndex(i).OnStateEntered += OnLastSelectionCompleted;
                            isLastSelectionCompleted = true;
                        }
                        // Each unpicked item is revealed with isSuccess false and its own icons
                        // entry, with the final pick's index passed as the value GetState
                        // compares.
                        StartSelectedAnimation(i, response.icons[i], (int)response.amount, selection, (int)response.multiplayer, false);
                    }
                }
            };
            StartSelectedAnimation(selection, response.icons[selection], (int)response.amount, selection, (int)response.multiplayer);
        }

        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
        }

        /// <summary>
        /// A restored round shows the picks made before it was left: each item picked (userChoices) in the state of
        /// its win (icons, in the same order), no longer touchable, the fails among them counted again.
        /// </summary>
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            // When values is shorter than userChoices, the missing entry gives 0. That can never
            // produce the special state, because 0 times the multiplier is 0 and the amount must
            // be above 0.
            for (var i = 0; i < mBonusStartGameMessage.userChoices.Count; i++)
            {
                var selection = mBonusStartGameMessage.userChoices[i];
                GetItemByIndex(selection).IsTouchable = false;
                StartSelectedAnimation(selection, mBonusStartGameMessage.icons[i], (int)mBonusStartGameMessage.amount,
                    mBonusStartGameMessage.values.ElementAtOrDefault(i), (int)mBonusStartGameMessage.multiplayer);
            }
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // The newest win is the last non-negative icon (0 if there is none), and the newest
            // value is the last entry of values (0 if it is empty); isMinigameFinished is not
            // read.
            var responseWinAmount = response.icons.LastOrDefault(t => t >= 0);
            var responseSelection = response.values.LastOrDefault();
            StartSelectedAnimation(selection, responseWinAmount, (int)response.amount, responseSelection, (int)response.multiplayer);
        }

        private void StartSelectedAnimation(int selection, long responseWinAmount, int totalWin, int responseSelection, int multiplayer, bool isSuccess = true)
        {
            // The index is recorded before the state machine check, so an item without a state
            // machine still counts as picked for the finish reveal.
            m_selectedItemIndexes.Add(selection);
            var state = GetState(multiplayer, responseSelection, responseWinAmount, isSuccess);
            var signRoundItem = GetItemByIndex(selection);
            var states = signRoundItem.Container.GetStateMachine();
            if(states != null)
            {
                // Each call adds another handler that rewrites the win text as amount divided by
                // the multiplier; for example, 600 / 3 shows 200.
                states.EventPosted += s =>
                {
                    var text = Scene.FindById<Evtero.Scene.V2.BitmapTextSceneObject>(m_configReader.WinPattern);
                    if (text != null)
                    {
                        text.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(totalWin/m_roundMultyplayer);
                    }
                };
                // WinStates[0] is the state GetState picks for a non-positive amount with
                // isSuccess. It adds a fail, plays round{RoundId}_lose and sends FailStatePattern,
                // filled with the new count, to the fail object.
                if (state.Equals(m_configReader.WinStates[0].StateKey))
                {
                    m_failCount++;
                    SoundManager.Play(string.Format("round{0}_lose", RoundId));
                    Scene.FindById<Evtero.Scene.V2.SceneObject>(FailPattern).StateMachine
                            .SendEvent(new Evtero.Events.ParamEvent<string>(string.Format(FailStatePattern, m_failCount)));
                } 
                else
                {
                    if (state.Equals(m_configReader.WinStates[1].StateKey))
                    {
                        SoundManager.Play(string.Format("item_win"));
                    }
                    else if (state.Equals(m_configReader.WinStates[2].StateKey))
                    {
                        SoundManager.Play(string.Format("special_item_win"));
                    }
                    // The amount is shown per multiplier by integer division; for example, 250
                    // with multiplier 2 shows 125. A zero or negative amount clears the text.
                    signRoundItem.Text = responseWinAmount > 0
                                                ? StringFormater.StringSeparatedByCommaFromNumber(responseWinAmount/m_roundMultyplayer)
                                                : string.Empty;
                }
                // Unpicked reveals pass through the dim pattern before their state, while picks
                // switch state directly.
                if (!isSuccess)
                {
                    signRoundItem.SequenceState(m_configReader.DimPattern, state);
                    return;
                }
                signRoundItem.SetState(state);
            }
        }

        private void OnLastSelectionCompleted(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= OnLastSelectionCompleted;
            OnFinishAnimationCompleted();
        }

        protected override RoundItem CreateRoundItem(int i)
        {
            var item = base.CreateRoundItem(i);
            if(item!=null)
            {
                // Items start untouchable; the round turns them on through SetRoundTouchable after
                // its scene is attached.
                item.IsTouchable = false;
            }
            return item;
        }

        /// <summary>
        /// Callers pass the win amount as icon and compare value against it. A positive amount
        /// gives state 1 and anything else gives state 0. When value times multiplier equals a
        /// positive amount, the result is state 2; for example, value 50, multiplier 2 and amount
        /// 100. The states come from WinStates when isSuccess is true and from LoseStates
        /// otherwise.
        /// </summary>
        private string GetState(int multiplayer, long value, long icon, bool isSuccess = true)
        {
            var state = icon > 0 
                            ? (isSuccess ? m_configReader.WinStates[1].StateKey : m_configReader.LoseStates[1].StateKey)
                            : (isSuccess ? m_configReader.WinStates[0].StateKey : m_configReader.LoseStates[0].StateKey);

            if (value*multiplayer == icon && icon > 0)
            {
                state = isSuccess ? m_configReader.WinStates[2].StateKey : m_configReader.LoseStates[2].StateKey;
            }
            return state;
        }
        #endregion 21$
    }
}
