/*
 * Runs a round without user selection that also shows a row of "left" objects. Create hides those
 * beyond n and fills the paytable texts from response values. UpdateLeftObjects plays the
 * container's selected animation for the current count, and when that state is entered,
 * ProcessingServerState puts every item into ItemStateToServer. Each item keeps re-entering that
 * state through RoundItemOnOnStateEntered until m_isResponseReceived is true. ButtonOnUp sets that
 * flag to false before the base tap handling.
 */
using Evtero.Components;
using Evtero.Events;
using Evtero.Xml;
using Slots.Common;
using System;
using Evtero.Content;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class RoundWithNCoiseWithoutUserSelection : RoundWithoutUserSelection
    {
        protected RoundItem m_leftContainer;
        protected int leftCount;
        protected bool m_isResponseReceived;

        public RoundWithNCoiseWithoutUserSelection(SlotsGame game, string path, XmlNode config, int roundId, int n, ConfigReaderType configReaderType)
            : base(game, path, config, roundId, configReaderType: configReaderType)
        {
            leftCount = n;
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ZALVETIA.Machines.Sound.ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            // DataWithNChoices is read without a null check, so the round's config must define it.
            var leftContainer = Scene.FindById<GameComponent>(m_configReader.DataWithNChoices.LeftObjectContainerPattern);
            m_leftContainer = new RoundItem(leftContainer) { Container = leftContainer };
            if (m_leftContainer.Container != null)
            {
                var counter = 0;
                GameComponent gameComponent;
                // Objects numbered from 0 are looked up until one is missing, and those at index
                // leftCount or above are hidden.
                while ((gameComponent = m_leftContainer.Container.FindById<GameComponent>(string.Format(m_configReader.DataWithNChoices.LeftObjectPattern, counter))) != null)
                {
                    if (counter >= leftCount)
                    {
                        gameComponent.Visible = false;
                    }

                    counter++;
                }
            }

            if ((m_configReader.m_paytableTextContainerPattern != null) && (m_configReader.PaytableStates != null))
            {
                var textContainer = Scene.FindById<GameComponent>(m_configReader.m_paytableTextContainerPattern);
                // Values beyond the number of paytable states are ignored. Each used value also
                // becomes the state's StateValue.
                for (var i = 0; i < response.values.Count; ++i)
                {
                    if (i < m_configReader.PaytableStates.Count)
                    {
                        m_configReader.PaytableStates[i].StateValue = response.values[i];
                        var stateText = textContainer.FindById<Evtero.Scene.V2.BitmapTextSceneObject>(m_configReader.PaytableStates[i].StateKey);
                        if (stateText != null)
                        {
                            stateText.TextRenderer.Text = response.values[i].ToString();
                            Shared.Utils.FixTextScale(stateText);
                        }
                    }
                }
            }
        }

        protected override void ButtonOnUp(GameComponent obj, AbstractTouchEvent ev)
        {
            m_isResponseReceived = false;
            base.ButtonOnUp(obj, ev);
        }

        protected void UpdateLeftObjects()
        {
            if (leftCount > 0)
            {
                m_leftContainer.OnStateEntered += LeftContainerOnItemSelected;
                // For example, leftCount 3 with a pattern "sel_{0}" plays "sel_3", then leftCount
                // becomes 2. At zero nothing plays and ProcessingServerState is not reached.
                m_leftContainer.SetState(string.Format(m_configReader.DataWithNChoices.ItemSelectedAnimationPattern, leftCount));
                leftCount--;
            }
        }

        private void LeftContainerOnItemSelected(object sender, EventArgs e)
        {
            (sender as RoundItem).OnStateEntered -= LeftContainerOnItemSelected;
            ProcessingServerState();
        }

        protected override void ProcessingServerState()
        {
            // A null or empty server state means the items are left as they are.
            if (!string.IsNullOrEmpty(m_configReader.DataWithoutUserSelections.ItemStateToServer))
            {
                foreach (var item in m_items)
                {
                    item.OnStateEntered += RoundItemOnOnStateEntered;
                    item.SetState(m_configReader.DataWithoutUserSelections.ItemStateToServer);
                }
            }
        }

        protected virtual void RoundItemOnOnStateEntered(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= RoundItemOnOnStateEntered;

            // While no response has arrived, the item re-enters the same state, which raises this
            // handler again. Once the flag is true the loop stops with the item in that state.
            if (!m_isResponseReceived)
            {
                var item = sender as RoundItem;
                item.OnStateEntered += RoundItemOnOnStateEntered;
                item.SetState(m_configReader.DataWithoutUserSelections.ItemStateToServer);
            }
        }
    }
}
