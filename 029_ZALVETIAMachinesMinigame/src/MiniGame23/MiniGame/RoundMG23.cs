/*
 * Plays a pick-a-safe round. Four safes show the response values sorted ascending, and each pick
 * is matched to the safe whose value equals the won amount. Each pick goes onto the animation
 * queue as two steps: the scripted selection animation, then an end callback. The callback counts
 * hits per safe, lights a safe when its hit count reaches that safe's threshold, re-enables input
 * after a restore and, on the last pick of a finished game, plays the win sound and raises the
 * finish event. A looping robber animation runs alongside and stops looping on that final step.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Tools;
using Evtero.Xml;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Shared;
using Evtero.Events;
using ZALVETIA.Machines.Sound;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame23.MiniGame
{
    public class RoundMG23 : Round
    {
        private const int m_coutSafes = 4;

        private bool m_isMinigameFinished;

        /// <summary>
        /// Full icon list of the finished response; on the final pick, item i is dimmed with the
        /// safe index of m_icons[i].
        /// </summary>
        private List<long> m_icons;
        /// <summary>
        /// Safe values sorted ascending; position i is the value shown on safe_i and the index
        /// GetIndexSafe returns for that value.
        /// </summary>
        private readonly List<int> m_values = new List<int>(m_coutSafes);
        /// <summary>
        /// One list per safe whose Count is the number of picks that hit that safe; only the count
        /// is read, the stored zeros are placeholders.
        /// </summary>
        private readonly List<List<int>> m_levelUnlockSafes = new List<List<int>>(m_coutSafes);
        private readonly List<SceneObject> m_safeSceneObject = new List<SceneObject>(m_coutSafes);
        /// <summary>
        /// Safes currently lit; on the final pick the won safe is removed and the remaining ones
        /// receive light_end.
        /// </summary>
        private readonly List<int> m_indexSafesGlow = new List<int>();

        /// <summary>
        /// Set by Restore so the end callback re-enables input once the replayed queue reaches its
        /// last step.
        /// </summary>
        private bool m_isNeedSetEnableControls;

        private AbstractState m_manState;
        private SceneObject m_manSceneObject;

        /// <summary>
        /// Amount of the most recently started pick, read back by the end callback queued right
        /// after it.
        /// </summary>
        private int m_currentValue;

        /// <summary>
        /// Lets the switch to bg_music_one_pick happen only once, on the first safe that lights.
        /// </summary>
        private bool m_isNeedChangeBgMusic = true;

        public RoundMG23(SlotsGame game, string path, XmlNode config, int roundId = 1) : base(game, path, config, roundId)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            for (int i = 0; i < m_coutSafes; i++)
            {
                m_levelUnlockSafes.Add(new List<int>());
                m_safeSceneObject.Add(Scene.FindById<SceneObject>(string.Concat("safe_", i)));
            }

            m_manSceneObject = Scene.FindById<SceneObject>("robber");
            m_manState = m_manSceneObject.StateMachine.FindStateById<AbstractState>("anim");
            // The robber's anim state drives the loop: its start restarts robber_music and its end
            // re-enters the state.
            m_manState.EnterAction.Done += AnimationManFinished;
            m_manState.EnterAction.Beginning += AnimationManStart;
        }

        private void AnimationManStart()
        {
            if (SoundManager != null)
            {
                // Stopping before playing makes each loop pass restart robber_music.
                SoundManager.Stop("robber_music");
                SoundManager.Play("robber_music");
            }
        }

        private void AnimationManFinished()
        {
            if (!IsDestroyed)
            {
                // Loops the robber by sending static and then anim again. It stops looping only
                // when the game is finished and just the final queued step remains. A destroyed
                // round is left alone.
                if (!m_isMinigameFinished || m_queueAnimationManager.Count != 1)
                {
                    m_manSceneObject.StateMachine.SendEvent(new ParamEvent<string>("static"));
                    m_manSceneObject.StateMachine.SendEvent(new ParamEvent<string>(m_manState.Id));
                }
            }
        }

        public override void SetRoundTouchable(bool isTouchable)
        {
            foreach (var roundItem in m_items)
            {
                // Only items still enabled are changed, so picked items stay untouchable when
                // input is turned back on.
                if (roundItem.Enable)
                    roundItem.IsTouchable = isTouchable;
            }
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            // The safe values come from the RESTORE_ICONS extra list, while icons and values hold
            // the saved picks pairwise: icons[i] is the item index and values[i] is its won
            // amount.
            List<int> valueList = mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            SetValues(valueList);
            SetRoundTouchable(false);

            m_isNeedSetEnableControls = true;

            // The robber starts at once because a restored round skips the start popup that would
            // normally start it.
            m_manSceneObject.StateMachine.SendEvent(new ParamEvent<string>(m_manState.Id));

            for (int i = 0; i < mBonusStartGameMessage.icons.Count; i++)
            {
                m_items[(int)mBonusStartGameMessage.icons[i]].Enable = false;
                // Copying i gives each queued lambda its own index; a for loop shares one
                // variable, so without the copy every lambda would read the final value.
                int index = i;
                m_queueAnimationManager.AddToQueue(() => StartItemAnimation((int)mBonusStartGameMessage.icons[index], mBonusStartGameMessage.values[index]));
                m_queueAnimationManager.AddToQueue(ExecutorStatesOnOnExecuteEnded, ActionType.Empty);
            }
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // On the final response the full icon list is kept for dimming, and input is closed
            // before the last animation is queued.
            if (isMinigameFinished)
            {
                m_isMinigameFinished = true;
                m_icons = response.icons;
                SetRoundTouchable(false);
            }

            // The amount is cast to int and has to equal one of the safe values; otherwise
            // GetIndexSafe returns -1.
            m_queueAnimationManager.AddToQueue(() => StartItemAnimation(selection, (int)response.amount));
            m_queueAnimationManager.AddToQueue(ExecutorStatesOnOnExecuteEnded, ActionType.Empty);
        }

        private void StartItemAnimation(int selection, int amount)
        {
            string animName = "SelectionRun";
            bool isLastState = false;
            m_currentValue = amount;

            int indexSafe = GetIndexSafe(amount);

            m_items[selection].Enable = false;
            (m_items[selection].Container as SceneObject).IsTouchable = false;

            Dictionary<string, AbstractAction> states = new Dictionary<string, AbstractAction>();
            AbstractAction actionItemSelectionRun = new EmptyIntervalAction(0f);
            actionItemSelectionRun.Beginning += () =>
            {
                if (SoundManager != null)
                {
                    SoundManager.Play("item" + indexSafe);
                }
            };
            states.Add("ActionItemSelectionPlay", actionItemSelectionRun);

            AbstractAction actionItemRun = new EmptyIntervalAction(0F);
            int currentIndexSafe = indexSafe;
            // The current pick and its end callback are the last two queue entries. A count of 2
            // or less on a finished game therefore marks the final pick, which uses the
            // SelectionRunFinished scenario and its extra actions.
            if (m_queueAnimationManager.Count <= 2 && m_isMinigameFinished)
            {
                animName = "SelectionRunFinished";
                isLastState = true;
                actionItemRun.Beginning += () =>
                {
                    if (!IsDestroyed)
                    {
                        for (int i = 0; i < m_icons.Count; i++)
                        {
                            if (m_items[i].Enable)
                                m_items[i].SetState("dim_" + GetIndexSafe(m_icons[i]));
                        }

                        // The won safe keeps its glow; only the other lit safes are switched off.
                        m_indexSafesGlow.Remove(currentIndexSafe);
                        foreach (var glowIndex in m_indexSafesGlow)
                        {
                            m_safeSceneObject[glowIndex].StateMachine.SendEvent(new ParamEvent<string>("light_end"));
                        }
                    }
                };

                AbstractAction acctionFinisedPlay = new EmptyIntervalAction(0f);
                acctionFinisedPlay.Beginning += () =>
                {
                    if (SoundManager != null)
                    {
                        // Safe 3 holds the largest value because the values are sorted, so it gets
                        // the big open sound.
                        SoundManager.Play(currentIndexSafe == 3 ? "safe_big_open" : "safe_small_open");
                    }
                };
                states.Add("ActionFinishedPlay", acctionFinisedPlay);
            }

            states.Add("ActionItemRun", actionItemRun);

            SoundManager.Play("item");

            // CreateParametrs also records this hit on the safe, and the end callback checks that
            // count afterwards.
            m_executorStates.Execute(Scene, animName, CreateParametrs(selection, indexSafe, isLastState), states);
        }

        private void ExecutorStatesOnOnExecuteEnded()
        {
            int indexSafe = GetIndexSafe(m_currentValue);

            if (!IsDestroyed)
            {
                // IsLastButOne runs after CreateParametrs has counted this hit. Example: a second
                // pick landing on safe 1 makes its count 2, so safe 1 lights.
                if (IsLastButOne(indexSafe))
                {
                    m_safeSceneObject[indexSafe].StateMachine.SendEvent(new ParamEvent<string>("light"));
                    m_indexSafesGlow.Add(indexSafe);
                    if (m_isNeedChangeBgMusic)
                    {
                        m_isNeedChangeBgMusic = false;
                        SoundManager.Stop("bg_music");
                        SoundManager.Play("bg_music_one_pick", true);
                    }
                }
                else
                {
                    // Finishing happens only from the branch where no safe lights, on the last
                    // queued step, and it returns before input could be re-enabled.
                    if (m_isMinigameFinished && m_queueAnimationManager.Count == 1)
                    {
                        SoundManager.Play(indexSafe == 3 ? "safe_big_win" : "safe_small_win");
                        OnFinishAnimationCompleted();
                        return;
                    }
                }

                if (m_isNeedSetEnableControls && m_queueAnimationManager.Count == 1)
                {
                    m_isNeedSetEnableControls = false;
                    SetRoundTouchable(true);
                }
            }
        }

        /// <summary>
        /// True when the safe's hit count equals its threshold exactly: 2 for safes 0 and 1, 3 for
        /// safe 2, and 4 for safe 3. Because the test is equality, a safe lights only once even if
        /// it is hit again.
        /// </summary>
        private bool IsLastButOne(int indexSafe)
        {
            int countUnlockedMainIcons = m_levelUnlockSafes[indexSafe].Count;
            switch (indexSafe)
            {
                case 0:
                case 1:
                    if (countUnlockedMainIcons == 2)
                        return true;
                    break;
                case 2:
                    if (countUnlockedMainIcons == 3)
                        return true;
                    break;
                case 3:
                    if (countUnlockedMainIcons == 4)
                        return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Builds the scenario arguments: win_N, the item id from the config pattern, itemXsafeN,
        /// unlock_K and safe_N, plus a second safe_N on the final pick. Example: selection 2
        /// hitting safe 1 for the first time gives win_1, the patterned id for 2, item2safe1,
        /// unlock_0 and safe_1.
        /// </summary>
        private object[] CreateParametrs(int selection, int indexSafe, bool isFinished)
        {
            object[] items;
            if (isFinished)
            {
                items = new object[6];
                items[5] = "safe_" + indexSafe;
            }
            else
            {
                items = new object[5];
            }
            items[0] = "win_" + indexSafe;
            items[1] = string.Format(m_configReader.ItemPattern, selection);
            items[2] = string.Format("item{0}safe{1}", selection, indexSafe);
            // Must run exactly once per pick because GetLevelUnlockSafe increments the safe's hit
            // count.
            items[3] = "unlock_" + GetLevelUnlockSafe(indexSafe);
            items[4] = "safe_" + indexSafe;
            return items;
        }

        /// <summary>
        /// Returns the hit count before this hit and then adds one, so the first hit on a safe
        /// yields 0.
        /// </summary>
        private int GetLevelUnlockSafe(int indexSafe)
        {
            int countUnlockedMainIcons = m_levelUnlockSafes[indexSafe].Count;
            m_levelUnlockSafes[indexSafe].Add(0);
            return countUnlockedMainIcons;
        }

        /// <summary>
        /// Values accumulate and are sorted ascending, and at least four are needed for the text
        /// loop. Example: 500, 100, 2000, 250 become 100, 250, 500, 2000, so safe_0 shows 100 and
        /// safe_3 shows 2000.
        /// </summary>
        public void SetValues(IEnumerable<int> values)
        {
            foreach (int value in values)
            {
                m_values.Add(value);
            }

            m_values.Sort();

            for (int i = 0; i < m_coutSafes; i++)
            {
                BitmapTextSceneObject safeText = Scene.FindById<BitmapTextSceneObject>(string.Format("safe_{0}_text", i));
                safeText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(m_values[i]);
                Utils.FixTextScale(safeText);
            }
        }

        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
            // A response without icons means no picks have been made yet, so the intro popup and
            // its music run; otherwise input opens at once.
            if (response.icons == null)
            {
                PopupRound.ShowIntroScene();
                SoundManager.Play("bg_music_start_popup", true);
            }
            else
            {
                SetRoundTouchable(true);
            }
        }

        protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
        {
            SoundManager.Stop("bg_music_start_popup");
            SoundManager.Play("bg_music", true);

            // The robber starts only after the popup closes, together with the main background
            // music.
            m_manSceneObject.StateMachine.SendEvent(new ParamEvent<string>(m_manState.Id));
        }

        protected override void AfterAddFinishPopup(object sender, GameComponent scene)
        {
            m_manSceneObject.StateMachine.SendEvent(new ParamEvent<string>("empty"));
        }

        /// <summary>
        /// Linear search for the safe whose value equals the amount; returns -1 when none matches.
        /// </summary>
        private int GetIndexSafe(long amount)
        {
            for (int i = 0; i < m_values.Count; i++)
            {
                if (m_values[i] == amount)
                    return i;
            }

            return -1;
        }

        public override void Dispose()
        {
            // Unsubscribing from the robber state keeps its actions from calling into a disposed
            // round.
            m_manState.EnterAction.Done -= AnimationManFinished;
            m_manState.EnterAction.Beginning -= AnimationManStart;
            base.Dispose();
        }
    }
}
