/*
 * Provides an abstract pick round that counts picks with a local FakePicksAvailable as well as
 * m_picksAvailable, so taps past the allowed picks are dropped before reaching the base class.
 * Create hides the "left" objects beyond the starting count n and copies response values into the
 * paytable states and their texts. SetPicksCounter brings the local counter back in line with the
 * real one. Subclasses drive results through StartSelectedAnimation, which uses up a pick and
 * updates the total. Restore is empty, and the intro only enables touch.
 */
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene.V2;
using Slots.Common.Machines;
using System;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public abstract class RoundWithNCoice : Round
    {
        protected RoundItem m_leftContainer;
        /// <summary>
        /// Starts at n; UpdateLeftObjects lowers it and stops at zero.
        /// </summary>
        protected int leftCount;
        protected bool m_isResponseReceived;
        /// <summary>
        /// Lowered on each tap in ButtonOnUp before any server answer. Create and SetPicksCounter
        /// reset it to m_picksAvailable.
        /// </summary>
        protected int FakePicksAvailable;


        protected RoundWithNCoice(SlotsGame game, string path, XmlNode config, int n, int roundId = 1)
            : base(game, path, config, roundId, configReaderType: ConfigReaderType.Default)
        {
            leftCount = n;
        }

        protected virtual void StartSelectedAnimation(int selection, BonusLevelResponse response, ActionActivator actvr)
        {
            // SetPicksCounter also copies the new m_picksAvailable into FakePicksAvailable.
            m_picksAvailable--;
            SetPicksCounter(m_picksAvailable);
            UpdateTotalWin(response);
            m_items[selection].Enable = false;
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ZALVETIA.Machines.Sound.ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            FakePicksAvailable = m_picksAvailable;

            GameComponent leftContainer = null;
            if (m_configReader.DataWithNChoices != null)
            {
                leftContainer = Scene.FindById<GameComponent>(m_configReader.DataWithNChoices.LeftObjectContainerPattern);
            }

            // The container is wrapped even when it was not found; a null Container then skips the
            // hiding loop.
            m_leftContainer = new RoundItem(leftContainer) { Container = leftContainer };
            if (m_leftContainer.Container != null)
            {
                var counter = 0;
                if (m_configReader.DataWithNChoices != null && !string.IsNullOrEmpty(m_configReader.DataWithNChoices.LeftObjectPattern))
                {
                    GameComponent gameComponent;
                    // Objects numbered 0, 1, 2 and so on are looked up until one is missing, and
                    // those at index leftCount or above are hidden. For example, n=3 with five
                    // objects hides 3 and 4.
                    while ((gameComponent = m_leftContainer.Container.FindById<GameComponent>(string.Format(m_configReader.DataWithNChoices.LeftObjectPattern, counter))) != null)
                    {
                        if (counter >= leftCount)
                        {
                            gameComponent.Visible = false;
                        }

                        counter++;
                    }
                }
            }
            if ((m_configReader.m_paytableTextContainerPattern != null) && (m_configReader.PaytableStates != null))
            {
                var textContainer = Scene.FindById<GameComponent>(m_configReader.m_paytableTextContainerPattern);
                for (var i = 0; i < response.values.Count; ++i)
                {
                    // Values beyond the number of paytable states are ignored. Each used value is
                    // stored as the state's StateValue as well as shown.
                    if (i < m_configReader.PaytableStates.Count)
                    {
                        m_configReader.PaytableStates[i].StateValue = response.values[i];
                        var stateText = textContainer.FindById<BitmapTextSceneObject>(m_configReader.PaytableStates[i].StateKey);
                        if (stateText != null)
                        {
                            stateText.TextRenderer.Text = response.values[i].ToString();
                            Shared.Utils.FixTextScale(stateText);
                        }
                    }
                }
            }
        }

        public override void SetPicksCounter(int count)
        {
            base.SetPicksCounter(count);
            FakePicksAvailable = m_picksAvailable;
        }

        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
            SetRoundTouchable(true);
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
        }

        protected override void ButtonOnUp(GameComponent obj, AbstractTouchEvent ev)
        {
            m_isResponseReceived = false;
            FakePicksAvailable--;


            // For example, with one pick left the first tap brings FakePicksAvailable to 0 and is
            // forwarded. A second tap brings it to -1 and is dropped until SetPicksCounter resets
            // the count.
            if (FakePicksAvailable >= 0)
            {
                base.ButtonOnUp(obj, ev);
            }
        }

        protected void UpdateLeftObjects()
        {
            if (leftCount > 0)
            {
                leftCount--;
            }
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            // Also requires FakePicksAvailable >= 0. The index is recorded and the item locked
            // before the selection event fires.
            if ((selection >= 0) && FakePicksAvailable >= 0)
            {
                m_selectedItemIndexes.Add(selection);

                GetItemByIndex(selection).IsTouchable = false;
                FireRoundItemSelected(selection);
            }
        }

        /// <summary>
        /// Only unsubscribes the handler; subclasses can override this to add behaviour.
        /// </summary>
        protected virtual void RoundItemOnOnStateEntered(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= RoundItemOnOnStateEntered;
        }
    }
}
