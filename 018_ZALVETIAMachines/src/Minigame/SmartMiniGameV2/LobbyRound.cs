/*
 * Runs a lobby round's pick animation along one of two paths, chosen by whether an executor is set
 * in m_executorStates. CreateLobby stores two flags that switch the intro scene and executor setup
 * on or off, then hands creation to the base Round. With an executor, StartSelectedAnimation runs
 * the named state with parameters from CreateParametrs plus the actions added through
 * AddActionIntoExecuter, and it reports completion when the executor ends. Without one, the picked
 * item enters the win-select state, and when that state's enter action is done the other items
 * switch to their not-selected state. Restore reads the pick from the response and replays the
 * same animation.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Slots.Common.API.Model.Machine;
using ReelsEngine.V2ToV3Migration;
using Evtero.Events;
using Evtero.Fsm;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero.Models;
using Evtero.Ext;
using Slots.Common.Machines;
using Evtero.Content;
using Evtero.Xml;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    /// <summary>
    /// Лобби раунд со всеми сущностями.
    /// </summary>
    public class LobbyRound : Round
    {
        /// <summary>
        /// Name of the executor state passed to Execute. It starts as "GotoNextRound" and
        /// ChangeNameExecuterState replaces it.
        /// </summary>
        protected string m_NameExecuterState = "GotoNextRound";

        /// <summary>
        /// Set by CreateLobby. When false, ShowIntroScene skips the base intro scene.
        /// </summary>
        protected bool m_isNeedShowIntroScene;

        /// <summary>
        /// Set by CreateLobby. When false, InitExecutor skips the base executor setup.
        /// </summary>
        protected bool m_isNeedInitExecuter;

        /// <summary>
        /// Named actions passed to the executor on every Execute call in StartSelectedAnimation.
        /// </summary>
        private readonly Dictionary<string, AbstractAction> m_dictionary = new Dictionary<string, AbstractAction>();

        /// <summary>
        /// Создание лобби
        /// </summary>
        public LobbyRound(Slots.Common.SlotsGame game, string path, XmlNode config, int roundId = 1)
            : base(game, path, config, roundId, ConfigReaderType.RoundLobby)
        {
        }

        /// <summary>
        /// Старт анимации выигрыша раунда.
        /// </summary>
        public virtual void StartRoundAnimation()
        {
        }

        /// <summary>
        /// Изменить имя стейта.
        /// </summary>
        public void ChangeNameExecuterState(string name)
        {
            m_NameExecuterState = name;
        }

        /// <summary>
        /// Показывает вступительный экран
        /// </summary>
        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
            if (m_isNeedShowIntroScene)
            {
                base.ShowIntroScene(startParams, response);
            }
        }

        /// <summary>
        /// инициализирует исполнителя.
        /// </summary>
        protected override void InitExecutor()
        {
            if (m_isNeedInitExecuter)
            {
                base.InitExecutor();
            }
        }

        /// <summary>
        /// получить исполнитель анимации для бонусных сцен.
        /// </summary>
        public StateMachineExecute GetStateMachineExecute()
        {
            return m_executorStates;
        }

        /// <summary>
        /// Записать исполнитель анимации для бонусных сцен.
        /// </summary>
        public void SetStateMachineExecute(StateMachineExecute executorStates)
        {
            // Keeps the object returned by Copy(true), not the argument itself.
            m_executorStates = executorStates.Copy(true);
        }

        public virtual void CreateLobby(IContentManager contentManager, BonusLevelResponse response
            , ISoundManager soundManager, MinigameStartParams startParams, bool isNeedShowIntroScene = false, bool isNeedInitExecuter = false)
        {
            // Both flags are stored before base.Create runs, so any call the base makes to the two
            // overrides during creation already sees this call's values.
            m_isNeedShowIntroScene = isNeedShowIntroScene;
            m_isNeedInitExecuter = isNeedInitExecuter;

            base.Create(contentManager, response, soundManager, startParams);
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            // Only one completion handler is attached, on the first item that isn't the pick. For
            // example, with three items and selection 0, item 1 carries it. With a single item
            // that is also the pick, no handler is attached.
            bool isSubscribe = false;

            for (int i = 0; i < m_items.Count; i++)
            {
                // response.icons is indexed by item position, so it needs at least m_items.Count
                // entries.
                m_items[i].Text = response.icons[i].ToString();
                // The picked item keeps the state it is in and gets only its text.
                if (i == selection) continue;

                if (!isSubscribe)
                {
                    m_items[i].OnStateEntered += (sender, args) => OnFinishAnimationCompleted();
                    isSubscribe = true;
                }

                m_items[i].Text = response.icons[i].ToString();
                m_items[i].SetState(m_configReader.DataLobbyRounds.WinNotSelectState);
            }
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            int selection;
            // The executor path reads the pick with the configured pattern. The other path reads
            // "NUMBER_OF_ROOM" and rebuilds icons from the "FAILS" int list widened to long.
            if (m_executorStates != null)
            {
                selection = mBonusStartGameMessage.GetAdditionalValue(m_configReader.DataLobbyRounds.ItemSelectionPattern, 0);
            }
            else
            {
                selection = mBonusStartGameMessage.GetAdditionalValue("NUMBER_OF_ROOM", 0);

                var newIcons = mBonusStartGameMessage.GetAdditionalValueList<int>("FAILS").Select(x => (long)x).ToList();
                mBonusStartGameMessage.icons = newIcons;
            }

            StartSelectedAnimation(selection, mBonusStartGameMessage);
        }

        public void AddActionIntoExecuter(string name, AbstractAction action)
        {
            // Dictionary.Add throws if the name is already present.
            m_dictionary.Add(name, action);
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            if (m_executorStates != null)
            {
                // Subscribes before Execute, so an end raised during Execute is still caught.
                // FinishAnimationExecution removes the handler again.
                m_executorStates.OnExecuteEnded += FinishAnimationExecution;
                m_executorStates.Execute(Scene, m_NameExecuterState, CreateParametrs(selection, response.icons), m_dictionary);

                SoundManager.Play("item");
            }
            else
            {
                var stateMachine = m_items[selection].Container.GetStateMachine();

                // Takes the enter action of the win-select state from the item's own state machine
                // so its end can be observed.
                var action = (((AbstractState)stateMachine).FindStateById<AbstractState>(m_configReader.DataLobbyRounds.WinSelectState).EnterAction as AbstractAction);

                m_items[selection].NumberText = response.icons[selection];

                // Hooked before SetState, so a Done raised while the state is entered is not
                // missed.
                action.Done += () => StartFinishAntimation(selection, response);

                m_items[selection].SetState(m_configReader.DataLobbyRounds.WinSelectState);
            }
        }

        protected virtual void FinishAnimationExecution(object sender, ExecuteArgs executeArgs)
        {
            // Unsubscribes first, so each StartSelectedAnimation produces one completion.
            m_executorStates.OnExecuteEnded -= FinishAnimationExecution;
            OnFinishAnimationCompleted();
        }

        protected virtual object[] CreateParametrs(int selection, List<long> icons)
        {
            // Filled as (state, item id) pairs, with the picked item's pair at 0 and 1 and the
            // rest from 2 on. For example, icons [0,5,7] with selection 1 gives WinSelectState and
            // item 1's id, then LoseNotSelectedState for item 0, then WinNotSelectState for item
            // 2: six slots in all.
            object[] result = new object[icons.Count * 2];

            int j = 2;
            for (int i = 0; i < icons.Count; i++)
            {
                if (i != selection)
                {
                    result[j++] = icons[i] == 0 ? m_configReader.DataLobbyRounds.LoseNotSelectedState : m_configReader.DataLobbyRounds.WinNotSelectState;
                    result[j++] = string.Format(m_configReader.ItemPattern, i);
                }
                else
                {
                    result[0] = icons[i] == 0 ? m_configReader.DataLobbyRounds.LoseSelectedState : m_configReader.DataLobbyRounds.WinSelectState;
                    result[1] = string.Format(m_configReader.ItemPattern, i);
                }
                // Each item's label also gets its comma-separated value as a side effect.
                m_items[i].Text = StringFormater.StringSeparatedByCommaFromNumber(icons[i]);
            }

            return result;
        }

        public void CenterRound(bool center)
        {
            // Only true moves the scene: X becomes (screen width − scene width) / 2, so a
            // 1280-wide screen and a 1000-wide scene give 140. A positive origin X is shifted by
            // the same amount as the position.
            m_needCenterRound = center;
            var model = m_scene.GetTransformModel();

            if (m_needCenterRound)
            {
                var old = model.Position;
                model.Position = new Vector2D((Utils.CoordinateSystem.Width - m_scene.GetSize().Width) * 0.5f, model.Position.Y);
                if (model.Origin.X > 0)
                {
                    model.Origin = new Vector2D(model.Origin.X + model.Position.X - old.X, model.Origin.Y);
                }
            }
        }

        protected override void ButtonOnUp(Evtero.Components.GameComponent obj, AbstractTouchEvent e)
        {
            // Touch on the round is turned off before the base handler runs, which blocks repeated
            // presses.
            SetRoundTouchable(false);
            base.ButtonOnUp(obj, e);
        }
    }
}
