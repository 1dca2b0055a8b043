/*
 * Round in which the player presses a server button instead of choosing an item. Create wires each
 * configured server button so that an up event makes it the current button and calls ButtonOnUp.
 * ButtonOnUp disables that button, sends it the dis event and reports selection -1. A result
 * response only updates the total win.
 */
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class RoundWithoutUserSelection: Round
    {
        /// <summary>
        /// The button that was pressed last; Create reassigns it for each button found, and every
        /// press sets it again.
        /// </summary>
        protected SceneObject m_sendToServerButton;

        public RoundWithoutUserSelection(SlotsGame game, string path, Evtero.Xml.XmlNode config, int roundId, ConfigReaderType configReaderType)
            : base(game, path, config, roundId, configReaderType)
        {
        }

        public override void Create(Evtero.Content.IContentManager contentManager, BonusLevelResponse response
            , Sound.ISoundManager soundManager, MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            for (int i = 0; i < m_configReader.DataWithoutUserSelections.ServerItemCount; i++)
            {
                m_sendToServerButton = Scene.FindById<SceneObject>(string.Format(
                    m_configReader.DataWithoutUserSelections.ServerItemPattern, i));

                // Captured per iteration because the field ends up pointing at the last button
                // found; the press handler restores the right one before calling ButtonOnUp.
                SceneObject button = m_sendToServerButton;
                m_sendToServerButton.TouchEvent += (o, e) =>
                {
                    if (e is UpEvent)
                    {
                        m_sendToServerButton = button;
                        ButtonOnUp(o, e);
                    }
                };
            }
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            UpdateTotalWin(response);
        }

        protected override RoundItem CreateRoundItem(int i)
        {
            // Items are bare wrapped scene objects with no container.
            return new RoundItem(Scene.FindById<SceneObject>(string.Format(m_configReader.ItemPattern, i))) {Container = null};
        }

        protected override void ButtonOnUp(Evtero.Components.GameComponent obj, Evtero.Events.AbstractTouchEvent ev)
        {
            m_sendToServerButton.SetIsTouchable(false);
            m_sendToServerButton.GetStateMachine().SendEvent(new Evtero.Events.ParamEvent<string>("dis"));
            OnRoundItemSelected(-1);
        }

        protected virtual void ProcessingServerState()
        {
            // Moves every item to the configured state, and does nothing when no state is
            // configured.
            if (!string.IsNullOrEmpty(m_configReader.DataWithoutUserSelections.ItemStateToServer))
                foreach (RoundItem item in m_items)
                    item.SetState(m_configReader.DataWithoutUserSelections.ItemStateToServer);
        }
    }
}
