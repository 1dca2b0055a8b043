namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ZALVETIA.Machines.Shared;
    using ZALVETIA.Machines.Sound;

    using Evtero.Components;
    using Evtero.Content;
    using Evtero.Events;
    using Evtero.Fsm;
    using Evtero.Resource.Scene.V2;
    using Evtero.Scene.V2.Builders.V2;
    using Evtero.Xml;

    using ReelsEngine;
    using ReelsEngine.V2ToV3Migration;

    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Machines;
    using Slots.Common.Utils;

    using XLog;
    using Evtero.Scene.V2;
    using Evtero.Ext.Utils;
    using Evtero.Ext;

    /// <summary>
    /// Описывает раунд применимый в бонус-игре.
    /// </summary>
    public abstract class Round : IMiniGameRound, IDisposable
    {
        /// <summary>
        /// Это свойство используется в фикче ViP Bonus.
        /// Свойству должно быть присвоено состояние в которое нужно перейти после старта корневой сцены машины.
        /// Использовать только если вы точно понимайте смысл фичи.
        /// </summary>
        public string GlobalState;

        /// <summary>
        /// Статус раунда.
        /// </summary>
        public bool IsDestroyed;

        /// <summary>
        /// Не обрабатывать выбор пользователя.
        /// </summary>
        public bool IgnoreUserSelection;
        
        /// <summary>
        /// Бэграунд в мини-игре?
        /// </summary>
        public bool IsNeedBgMusicNotStart;

        #region Поля

        /// <summary>
        /// Содержит последни выиграш.
        /// </summary>
        protected BitmapTextSceneObject m_winText;

        /// <summary>
        /// Содержит количество доступных выборов.
        /// </summary>
        private BitmapTextSceneObject m_picks;

        /// <summary>
        /// Контейнер корневой сцены мини-игры.
        /// </summary>
        protected GameComponent m_scene;

        /// <summary>
        /// Путь к ресурсу сцены раунда.
        /// </summary>
        protected string m_roundResourcePath;

        /// <summary>
        /// Содержит ссылку на игру.
        /// </summary>
        protected SlotsGame m_game;

        /// <summary>
        /// Содержит индексы выбранных итемов раунда.
        /// </summary>
        protected List<int> m_selectedItemIndexes;

        /// <summary>
        /// Содержит доступное количество выборов в раунде.
        /// </summary>
        protected int m_picksAvailable;

        /// <summary>
        /// Нужно ли раунд масштабировать по центру экрана.
        /// </summary>
        protected bool m_needCenterRound;

        /// <summary>
        /// State Machine насктроек партерна сцены.
        /// </summary>
        protected StateMachineExecute m_executorStates;

        /// <summary>
        /// Менеджер анимаций для игрока конфигурационной сцены.
        /// </summary>
        protected QueueAnimationManager m_queueAnimationManager;

        /// <summary>
        /// Содержит обьекты SceneObject описывающие раунд.
        /// </summary>
        protected readonly List<RoundItem> m_items = new List<RoundItem>();

        /// <summary>
        /// Содержит конфигурационные данные раунда.
        /// </summary>
        protected ConfigReader m_configReader;

        /// <summary>
        /// Контент менеджер для работы с ресурсами раунда.
        /// </summary>
        protected IContentManager m_contentManager;

        /// <summary>
        /// Логгер раунда.
        /// </summary>
        protected static readonly Logger Log = LogManager.Default.GetLogger(typeof(Round).Name);

        #endregion

        public bool IsWon = true;

        #region Ивенты

        /// <summary>
        /// Событие завершения анимации раунда.
        /// </summary>
        public event EventHandler RoundEndAnimationFinished;

        /// <summary>
        /// Событие срабатывающее при выборе итема раунда.
        /// </summary>
        public event EventHandler<RoundItemSelectedEventArgs> RoundItemSelected;

        /// <summary>
        /// Event enlighting that the animations are completed.
        /// </summary>
        public event EventHandler FinishAnimationCompleted;

        #endregion

        #region Свойства

        /// <summary>
        /// Идентификатор раунда. Подразумевается что раунды нумеруются начиная с 1.
        /// </summary>
        public int RoundId { get; protected set; }

        /// <summary>
        /// Менеджер звука.
        /// </summary>
        public ISoundManager SoundManager { get; protected set; }

        /// <summary>
        /// Управляюший экран. Содержит Intro и на экран.
        /// Для тех машин, которые в экранах попапах содержат выбор призовых ставок.
        /// </summary>
        public PopupsRound PopupRound { get; protected set; }

        /// <summary>
        /// Ссылка на игру.
        /// </summary>
        public SlotsGame Game
        {
            get
            {
                return m_game;
            }
        }

        /// <summary>
        /// Корневая сцена раунда.
        /// </summary>
        public GameComponent Scene
        {
            get
            {
                return m_scene;
            }
        }

        /// <summary>
        /// Итемы раунда.
        /// </summary>
        public IEnumerable<RoundItem> Items
        {
            get
            {
                return m_items;
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Стартует анимацию после выбора итема.
        /// </summary>
        public virtual void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
        }

        /// <summary>
        /// Добавление финишного попапа в корневую сцену.
        /// </summary>
        protected virtual void AfterAddFinishPopup(object sender, GameComponent scene)
        {
        }

        protected virtual void AfterCloseStartPopup(object sender, EventArgs eventArgs) {
        }


        /// <summary>
        /// Конструктор для конфигурационной игры.
        /// </summary>
        /// <param name="game">Ссылка на игру.</param>
        /// <param name="path">Путь к конфигурационному файлу.</param>
        /// <param name="config">Xml конфигурационный файл.</param>
        /// <param name="roundId">Идентификатор раунда. Подразумевается что раунды нумеруются начиная с 1.</param>
        /// <param name="configReaderType">Тип конфигурационного файла</param>
        protected Round(SlotsGame game, string path, XmlNode config, int roundId = 1, ConfigReaderType configReaderType = ConfigReaderType.Default)
        {
            m_game = game;
            RoundId = roundId;
            m_roundResourcePath = path;
            m_configReader = new ConfigReader(config, configReaderType);

            // The picks counter starts from the config value and is decremented by
            // OnRoundItemSelected.
            m_picksAvailable = m_configReader.PicksAvailable;
            IgnoreUserSelection = m_configReader.IgnoreUserSelection;
            GlobalState = m_configReader.GlobalState;

            // Capacity is sized to the item count, since one round can select each item at most
            // once.
            m_selectedItemIndexes = new List<int>(m_configReader.ItemsCount);
            // The flag is only set when an intro scene is described; otherwise it keeps its
            // default of false.
            if (m_configReader.IntroSceneDescription != null) IsNeedBgMusicNotStart = m_configReader.IntroSceneDescription.IsBgMusicAvaible;
        }

        /// <summary>
        /// Инициализация раунда.
        /// </summary>
        /// <param name="contentManager">Контент-менеджер.</param>
        /// <param name="response">Ответ сервера с параметрами бонус-игры</param>
        /// <param name="soundManager">Менеджер звуков.</param>
        /// <param name="startParams">Набор параметров, с которыми была запущена бонус-игра.</param>
        public virtual void Create(IContentManager contentManager,
                                   BonusLevelResponse response,
                                   ISoundManager soundManager, 
                                   MinigameStartParams startParams)
        {
            // The content manager must be stored before InitExecutor, which opens its config
            // stream through it.
            this.m_contentManager = contentManager;

            var resource = contentManager.Load<SceneResource>(this.m_roundResourcePath);

            var sceneBuilder = new SceneBuilder(this.Game,
                                                contentManager);

            this.SoundManager = soundManager;

            // Items, text patterns and global states are all looked up by id under this "root"
            // object.
            this.m_scene = sceneBuilder.BuildSceneObject<SceneObject>("root", resource);
            this.m_scene.Initialize();

            this.InitExecutor();
            // m_executorStates may be null here when neither configStates.xml file exists.
            this.m_queueAnimationManager = new QueueAnimationManager(this.m_executorStates);

            // Centering applies if either the config or a derived class asks for it.
            if (m_configReader.IsNeedCenterRound || m_needCenterRound)
            {
                Utils.CenterScene(this.m_scene, this.m_game);
                Utils.FixSlotCoordinateSystemPosition(m_scene);
            }

            // Item ids come from ItemPattern with the index filled in, so a pattern like "item{0}"
            // yields "item0", "item1" and so on.
            for (int i = 0; i < this.m_configReader.ItemsCount; i++)
            {
                RoundItem roundItem = this.CreateRoundItem(i);

                if (roundItem.Container != null)
                {
                    (roundItem.Container as SceneObject).TouchEvent += ItemOnTouch;
                }

                this.m_items.Add(roundItem);
            }

            // Runs after the items are built because it needs the response amount and the
            // configured picks count.
            this.InitTextPattern(response);

            this.PopupRound = new PopupsRound();
            // Handlers are attached before Create so that popup callbacks raised during creation
            // are not missed.
            this.PopupRound.OnAfterCloseStartPopup += this.AfterCloseStartPopup;
            this.PopupRound.OnAfterAddFinishPopup += this.AfterAddFinishPopup;
            this.PopupRound.Create(this, this.Game, m_contentManager, m_configReader);

            // Runs last, once items, text and popups all exist, because it either opens the intro
            // or makes the items touchable.
            ShowIntroScene(startParams, response);
        }

        /// <summary>
        /// Каждый активный итем раунда становится доступным или нет.
        /// </summary>
        public virtual void SetRoundTouchable(bool isTouchable)
        {
            foreach (var i in this.m_items)
            {
                i.IsTouchable = isTouchable;
            }
        }

        /// <summary>
        /// Проигрывает анимацию старта раунда.
        /// </summary>
        public void StartRoundBeginAnimation()
        {
            // GlobalStates[0] is the begin state and GlobalStates[1] the end state, so the config
            // must list at least two entries.
            var globalStatesContainer = Scene.FindById<GameComponent>(m_configReader.GlobalStatesContainer);
            var state = globalStatesContainer.GetStateMachine().FindStateById<AbstractState>(m_configReader.GlobalStates[0].StateValue);
            globalStatesContainer.GetStateMachine().SendEvent(new ParamEvent<string>(state.Id));
        }

        /// <summary>
        /// Проигрывает анимацию окончания раунда.
        /// </summary>
        public void StartRoundEndAnimation()
        {
            var globalStatesContainer = Scene.FindById<GameComponent>(m_configReader.GlobalStatesContainer);
            var state = globalStatesContainer.GetStateMachine().FindStateById<AbstractState>(m_configReader.GlobalStates[1].StateValue);

            // The fire-once handler detaches itself after the first Done, so replaying the end
            // state does not raise the event twice.
            EventUtils.SubscribeFireOnceEvent(
                a => state.EnterAction.Done += a,
                a => state.EnterAction.Done -= a,
                () =>
                {
                    if (this.RoundEndAnimationFinished != null)
                        this.RoundEndAnimationFinished(this, EventArgs.Empty);
                });

            // The event is sent only after subscribing, so an enter action that finishes at once
            // still raises RoundEndAnimationFinished.
            globalStatesContainer.GetStateMachine().SendEvent(new ParamEvent<string>(state.Id));
        }

        /// <summary>
        /// Обновляем значение выиграша.
        /// </summary>
        /// <param name="response">Данные бонус-игры.</param>
        public void UpdateTotalWin(BonusLevelResponse response)
        {
            // Unlike InitTextPattern, this does not check m_winText, so the scene must contain the
            // WinPattern object.
            this.m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
            Utils.FixTextScale(this.m_winText);
        }

        /// <summary>
        /// Обновление счетчика доступных выборов.
        /// </summary>
        /// <param name="count">Доступное колличество выборов.</param>
        public virtual void SetPicksCounter(int count)
        {
            // The count is stored even when the scene has no picks text object.
            m_picksAvailable = count;
            if (m_picks != null)
            {
                m_picks.TextRenderer.Text = m_picksAvailable.ToString();
            }
        }

        /// <summary>
        /// Возвращает итем раунда по индексу.
        /// </summary>
        /// <param name="index">Идентификатор итема.</param>
        /// <returns>Итем раунда или null, если итема с таким индексом нет.</returns>
        public virtual RoundItem GetItemByIndex(int index)
        {
            // Negative indexes and indexes at or above the item count yield null.
            return (index >= 0 && index < m_items.Count) ? m_items[index] : null;
        }

        /// <summary>
        /// Обработка события выбора раундового итема.
        /// </summary>
        /// <param name="selection">Идентификатор пиковой ставки.</param>
        protected virtual void OnRoundItemSelected(int selection = -1)
        {
            // Декремент счетчика доступных выборов
            if (selection >= 0 && m_picksAvailable != 0)
            {
                // Example: with 3 picks left, picking item 4 records index 4 and leaves 2.
                m_selectedItemIndexes.Add(selection);
                m_picksAvailable--;
                this.SetPicksCounter(m_picksAvailable);
            }

            // The event is raised even when nothing was counted, such as when the selection is -1
            // or no picks are left.
            FireRoundItemSelected(selection);
        }

        /// <summary>
        /// Генерация события выбора итема раунда.
        /// </summary>
        protected void FireRoundItemSelected(int selection)
        {
            // Уведомляем о выборе итема.
            if (RoundItemSelected != null)
                RoundItemSelected(this, new RoundItemSelectedEventArgs(selection));
        }

        /// <summary>
        /// Проверяет является ли звук мнеджерм раунда.
        /// </summary>
        /// <returns>True, если звук управляется в раунде.</returns>
        public bool IsSoundManagerFromRound()
        {
            // The result is false whenever the config has no finish scene.
            bool result = false;

            if (m_configReader.FinishSceneDescription != null)
            {
                result = m_configReader.FinishSceneDescription.IsBgMusicAvaible;
            }

            return result;
        }

        /// <summary>
        /// Инициализация менеджера для анимации.
        /// </summary>
        protected virtual void InitExecutor()
        {
            // A per-round file is tried first, so RoundId 2 opens "bonus/round2/configStates.xml"
            // before the shared "bonus/rounds" file.
            var stream = m_contentManager.OpenStream("bonus/round" + RoundId + "/configStates.xml") ?? m_contentManager.OpenStream("bonus/rounds/configStates.xml");
            if (stream != null)
            {
                m_executorStates = new StateMachineExecute(stream);
            }
        }

        /// <summary>
        /// Инициализация партернов текста.
        /// </summary>
        protected void InitTextPattern(BonusLevelResponse response)
        {
            m_winText = this.m_scene.FindById<BitmapTextSceneObject>(m_configReader.WinPattern);
            m_picks = this.m_scene.FindById<BitmapTextSceneObject>(m_configReader.Picks);

            // Either text object may be missing from the scene; only the ones found are filled in.
            if (m_winText != null)
                this.m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);

            if (m_picks != null)
                this.m_picks.TextRenderer.Text = "" + (m_picksAvailable);
        }

        /// <summary>
        /// Показать Intro сцену.
        /// </summary>
        /// <param name="startParams">Парметры старта.</param>
        /// <param name="response">Ответ от сервера игровой логики.</param>
        protected virtual void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
            // The intro popup shows only on a fresh start whose response carries neither values
            // nor zIcons; a restored or resumed round skips it and enables the items directly.
            if (!startParams.IsRestored &&
                response.values == null &&
                response.zIcons == null)
            {
                this.PopupRound.ShowIntroScene();
            }
            else
            {
                SetRoundTouchable(true);
            }

        }

        /// <summary>
        /// Инициализация итема раунда.
        /// </summary>
        /// <param name="i">Идентификатор итема.</param>
        /// <returns>Раундовый итем.</returns>
        protected virtual RoundItem CreateRoundItem(int i)
        {
            return new RoundItem(
                Scene.FindById<GameComponent>(string.Format(m_configReader.ItemPattern, i)),
                string.Format(m_configReader.PrizeTextPattern ?? string.Empty, i));
        }

        /// <summary>
        /// Действие при выборе итема раунда.
        /// </summary>
        /// <param name="obj">Вид.</param>
        /// <param name="ev">Генерирующее событие действие пользователя.</param>
        protected virtual void ButtonOnUp(GameComponent obj, AbstractTouchEvent ev)
        {
            var btn = obj as Evtero.Scene.V2.Widgets.Button;
            // The button is disabled at once so that a second release cannot count the same item
            // twice.
            btn.IsTouchable = false;

            var item = this.m_items.FirstOrDefault(i => i.Container.Equals(btn));
            // This reads the config flag, not the IgnoreUserSelection field, so changing the field
            // after construction does not change the index sent.
            int index = m_configReader.IgnoreUserSelection ? -1 : m_items.IndexOf(item);

            OnRoundItemSelected(index);
        }

        private void ItemOnTouch(GameComponent o, AbstractTouchEvent e)
        {
            // Only the release of a touch counts as a pick, so pressing or dragging
            // alone never selects an item.
            if (e is UpEvent)
            {
                ButtonOnUp(o, e);
            }
        }

        /// <summary>
        /// Генерация события окончания аниации.
        /// </summary>
        protected void OnFinishAnimationCompleted()
        {
            // Уведомляем менеджер о завершении анимации.
            if (this.FinishAnimationCompleted != null)
                this.FinishAnimationCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Удаление компонента из сцены.
        /// </summary>
        /// <param name="obj">Объект для удаления.</param>
        /// <param name="dispose">Нужно ли заодно убить компонент.</param>
        protected void RemoveFromMainScene(GameComponent component, bool dispose = true)
        {
            // Does nothing after the round is destroyed or when given null.
            if (IsDestroyed || component == null)
                return;

            // A parentless object is removed from the root scene instead.
            if (component.GetParent() != null)
            {
                component.GetParent().RemoveChild(component, ComponentRemoveMode.Remove);
            }
            else
            {
                Scene.RemoveChild(component, ComponentRemoveMode.Remove);
            }

            if (dispose)
            {
                component.Dispose();
            }
            
        }

        /// <summary>
        /// Показывает итемы, которые не были выбраны с соответствующими значениями параметра values
        /// </summary>
        protected virtual void ShowNonSelectedItemsAsDimmed(BonusLevelResponse response, string defaultStateName,
            string winStateName, string loseStateName)
        {
            if (response.zIcons == null)
            {
                return;
            }
            // zIcons is indexed by item index, so it must hold at least as many entries as there
            // are items.
            var values = response.zIcons.Cast<Icon>().ToArray();
            for (int i = 0; i < m_items.Count; i++)
            {
                // Only items still in the default state are changed; items already showing a
                // result keep it.
                if ((m_items[i].Container.GetStateMachine() != null) && 
                    (m_items[i].Container.GetActiveStateId().Equals(defaultStateName)))
                {
                    // один из ранее выбранных или проигрышных итемов
                    // показывать выигрыш исходя из параметра values
                    m_items[i].NumberText = values[i].value;
                    // A value above zero shows the win state; zero or less shows the lose state.
                    m_items[i].SetState(values[i].value > 0 ? winStateName : loseStateName);
                }
            }
        }

        public virtual void Dispose()
        {
            if (this.PopupRound != null)
            {
                // Popup handlers are detached before the popup is disposed so that no callback
                // reaches this round during teardown.
                this.PopupRound.OnAfterCloseStartPopup -= this.AfterCloseStartPopup;
                this.PopupRound.OnAfterAddFinishPopup -= this.AfterAddFinishPopup;
                this.PopupRound.Dispose();
            }
            
            if (this.m_queueAnimationManager != null)
            {
                this.m_queueAnimationManager.Destroy();
            }

            if (this.m_executorStates != null)
            {
                this.m_executorStates.Dispose();
                // Cleared so that a second Dispose does not dispose the executor again.
                this.m_executorStates = null;
            }

            foreach (var i in this.m_items)
            {
                if (i.Container != null)
                {
                    (i.Container as SceneObject).TouchEvent -= ItemOnTouch;
                }

                i.Dispose();    
            }

            // Items are disposed one by one and then dropped; the scene reference is only cleared
            // here, not disposed.
            this.m_items.Clear();
            this.m_scene = null;
        }

        public abstract void Restore(BonusLevelResponse mBonusStartGameMessage);
        public abstract void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false);

        #endregion
    }
}
