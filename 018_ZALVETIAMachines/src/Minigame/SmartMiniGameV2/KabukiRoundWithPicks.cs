/*
 * Pick round variant in which a pick can reveal extra picks instead of a win. Both the public
 * StartSelectedAnimation and Restore turn picks into queued steps that call the protected
 * StartSelectedAnimation. That method runs the first executor context with two runtime callbacks,
 * for sound and pick effects. The pick counter and total win change in the executor's end handler,
 * so they update only after the item's animation has played, and the same handler starts the
 * ActionActivator paired with the queue entry.
 */
using System;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class KabukiRoundWithPicks : RoundWithPicks
    {
        public KabukiRoundWithPicks(SlotsGame game, string path, Evtero.Xml.XmlNode config, int roundId = 1)
            : base(game, path, config, roundId)
        {
        }


        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // Only the level amount is passed on: a negative amount is a refund of picks, a
            // non-negative one is a win.
            double resultAmount = response.levelAmount;

            if (isMinigameFinished)
            {
                SetRoundTouchable(false);
            }

            var defaultAction = new EmptyIntervalAction(0);
            var actvr = new ActionActivator(Game.FramePulse, defaultAction);
            // The entry is paired with actvr.Action, and actvr.Start() is called from the executor
            // end handler, so the paired action begins only once this pick's animation has
            // finished.
            m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(selection, resultAmount, actvr), actvr.Action);

            if (isMinigameFinished)
            {
                m_queueAnimationManager.AddToQueue(() =>
                    StartFinishAntimation(selection, response));
            }
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            SetRoundTouchable(false);

            var values = mBonusStartGameMessage.values;
            var icons = mBonusStartGameMessage.icons;
            int count = values.Count;
            // NUMBER_OF_ROOM indexes the FAILS list to seed the picks counter; for example room 2
            // with FAILS [5, 4, 3] gives 3 picks.
            int fails = mBonusStartGameMessage.GetAdditionalValue<int>("NUMBER_OF_ROOM");
            var allFails = mBonusStartGameMessage.GetAdditionalValueList<object>("FAILS");

            SetPicksCounter((int)allFails[fails]); 
            SetTotalWin(0);
            // Replays the earlier picks in order: each icon is recorded as selected and queued as
            // its own animation with its value, and touch is re-enabled only by the step queued
            // after the last one.
            for (int i = 0; i < count; i++)
            {
                var defaultAction = new EmptyIntervalAction(0);
                var actvr = new ActionActivator(Game.FramePulse, defaultAction);
                int icon = (int)icons[i];
                int value = values[i];
                m_selectedItemIndexes.Add(icon);
                m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(icon, value, actvr), actvr.Action);
            }
            m_queueAnimationManager.AddToQueue(() => SetRoundTouchable(true));
        }

        protected override void AfterAddFinishPopup(object sender, GameComponent scene)
        {
            Scene.FindById<GameComponent>("character").Visible = false;
        }


        protected void StartSelectedAnimation(int selection, double amount, ActionActivator actvr)
        {
            // The item shows the magnitude, so a refund of -2 picks displays 2.
            m_items[selection].NumberText = (int)Math.Abs(amount);

            EventHandler<ExecuteArgs> updatePicksCounterAction = null;

            // General case animation
            m_configReader.executorContexts[0].RuntimeActions.Clear();

            // The runtime action list was cleared just before, so the executor receives only this
            // pick's two named callbacks, character_sound and item_win, each run when its empty
            // action begins and each capturing this call's amount and selection.
            AbstractAction startAnimation = new EmptyIntervalAction(0);

            startAnimation.Beginning += () =>
                SoundManager.Play("character_" + RoundId);
            m_configReader.executorContexts[0].RuntimeActions.Add("character_sound", startAnimation);

            AbstractAction pickAnimation = new EmptyIntervalAction(0);

            pickAnimation.Beginning += () =>
            {
                if (amount < 0)
                {
                    // For a refund, a separate picks overlay is spawned at the chosen item's
                    // position and drawn on top; the pick-specific sound is tried first, and
                    // item_win is played if that call returns null.
                    RoundItem picksItem = GetPicksItem();

                    picksItem.NumberText = (int)Math.Abs(amount);
                    picksItem.Container.GetTransformModel().Position = m_items[selection].Container.GetTransformModel().Position;
                    picksItem.Container.DrawOrder = int.MaxValue;
                    m_scene.AddChild(picksItem.Container);

                    if (SoundManager.Play("item_win_pick") == null)
                        SoundManager.Play("item_win");
                }
                else
                {
                    SoundManager.Play("item_win");
                }
            };

            m_configReader.executorContexts[0].RuntimeActions.Add("item_win", pickAnimation);

            // Kabuki-specific animation
            updatePicksCounterAction = (a, b) =>
            {
                // Detaches itself first so it handles this pick only; the delegate was declared as
                // null beforehand so the lambda can refer to itself.
                m_executorStates.OnExecuteEnded -= updatePicksCounterAction;
                actvr.Start();

                if (amount < 0)
                {
                    // Refunded picks are added back and FakePicksAvailable is resynced, so taps
                    // held back by the tap-side counter are accepted again.
                    m_picksAvailable = m_picksAvailable + (int)Math.Abs(amount);
                    FakePicksAvailable = m_picksAvailable;
                    SetPicksCounter(m_picksAvailable);
                }
                else
                    SetTotalWin(amount);
            };

            m_executorStates.OnExecuteEnded += updatePicksCounterAction;
            m_executorStates.Execute(Scene, m_configReader.executorContexts[0].MethodName,
                m_configReader.executorContexts[0].GetParameters(selection, amount),
                m_configReader.executorContexts[0].RuntimeActions);
            // Eo Kabuki-specific code

            m_picksAvailable--;
            // The pick is charged right after the executor is started, apart from the end handler;
            // for example 3 picks with a -2 refund end at 4 whichever runs first.
            SetPicksCounter(m_picksAvailable);
        }
    }
}
