namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ZALVETIA.Machines.Shared;
	using ZALVETIA.Machines.Sound;
	using Evtero;
	using Evtero.Components;
	using Evtero.Events;
	using Evtero.Ext;
	using Evtero.Ext.Utils;
	using Evtero.Fsm;
	using Evtero.Scene.V2;
	using Evtero.Scene.V2.Widgets;
	using ReelsEngine;
	using ReelsEngine.V2ToV3Migration;
	using XLog;
	using Slots.Common.Utils;

    /// <summary>
    /// Класс итема раунда.
    /// </summary>
    public class RoundItem : IDisposable
    {
        #region Свойства

        /// <summary>
        /// Идентификатор итема раунда.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Первый контейнер кнопки.
        /// </summary>
        public GameComponent FirstButtonContainer { get; private set; }
        #endregion

        #region Свойства

        bool isTouchable;

        /// <summary>
        /// Доступность итема для выбора.
        /// </summary>
        public bool IsTouchable
        {
            get
            {
                return this.isTouchable;
            }

            set
            {
                // Every button's Down flag is reset, so a button held down at the moment of the
                // change does not stay pressed.
                this.isTouchable = value;
                foreach (var b in Buttons)
                {
                    b.Down = false;
                    b.IsTouchable = value;
                }
            }
        }

        #endregion

        #region Ивенты

        /// <summary>
        /// Событие выбора итема раунда.
        /// </summary>
        public event EventHandler<TouchEventArgs> ItemSelected;

        /// <summary>
        /// Провязка ивента входа в состояние.
        /// </summary>
        public event EventHandler OnStateEntered;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор SceneObject описывающего итем.
        /// </summary>
        /// <param name="itemContainer">Контейнер сцены.</param>
        public RoundItem(GameComponent itemContainer)
            : this(itemContainer, string.Empty)
        {
        }

        /// <summary>
        /// Конструктор SceneObject описывающего итем.
        /// </summary>
        /// <param name="itemContainer">Контейнер сцены.</param>
        /// <param name="textId">Идентификатор партерна, который содержит округлый текст.</param>
        public RoundItem(GameComponent itemContainer, string textId)
        {
            // The container counts as the single button only if it is an AbstractButton; otherwise
            // Buttons is empty and Initialize uses the container itself.
            var button = itemContainer as AbstractButton;
            var lstButtons = new List<AbstractButton>();
            if (button != null)
                lstButtons.Add(button);

            Buttons = lstButtons;
            
            Initialize(itemContainer, textId);

            // Only this constructor sets Enable; the btnId constructor leaves it false.
            this.Enable = true;
        }

        private void Initialize(GameComponent itemContainer, string textId)
        {
            Container = itemContainer;
            stateMachines = new List<BaseState>();
            if ((Buttons != null) && (Buttons.Any()))
            {
                var txtComponentsList = new List<BitmapTextSceneObject>();
                foreach (var b in this.Buttons)
                {
                    // With several buttons, the first one found stands for the item.
                    if (FirstButtonContainer == null)
                    {
                        FirstButtonContainer = b;
                    }
                    var txtComponent = b.FindById<GameComponent>(textId);

                    if (txtComponent != null)
                    {
                        var list = txtComponent.FindByType<BitmapTextSceneObject>();

                        if (list != null) txtComponentsList.AddRange(list);    
                    }

                    stateMachines.Add(b.StateMachine);
                    // Only release events reach AbstractButtonOnTouchUp.
                    b.TouchEvent += this.ButtonOnTouchEvent;
                }

                // In this branch TextObjects is never null, though it may be empty.
                TextObjects = txtComponentsList;
            }
            else
            {
                // Without a container, the item has no state machines and no text objects.
                if (Container != null)
                {
                    var txtComponent = Container.FindById<GameComponent>(textId);
                    stateMachines.Add(Container.GetStateMachine());
                    FirstButtonContainer = Container;
                    if (txtComponent != null)
                    {
                        TextObjects = txtComponent.FindByType<BitmapTextSceneObject>();
                    }
                }
            }
        }

        private void AbstractButtonOnTouchUp(GameComponent sceneObject, AbstractTouchEvent te)
        {
            // Обязательно проверяем, что именно эта кнопка была отжата.
            if (!sceneObject.IsInPointExt(te.Touch.Location))
            {
                return;
            }

            if (ItemSelected != null)
                ItemSelected(this, new TouchEventArgs(te.Touch));
        }

        private void ButtonOnTouchEvent(GameComponent o, AbstractTouchEvent e)
        {
            e.FilterEvent<UpEvent>(() => AbstractButtonOnTouchUp(o, e));
        }

        /// <summary>
        /// Конструктор SceneObject описывающего итем.
        /// </summary>
        /// <param name="itemContainer">Контейнер сцены.</param>
        /// <param name="textId">Идентификатор партерна, который содержит округлый текст.</param>
        /// <param name="btnId">Идентификатор кнопки.</param>
        public RoundItem(GameComponent itemContainer, string textId, string btnId)
        {
            // Every button under the container that has this id becomes part of the item.
            Buttons = itemContainer.FindAllById<AbstractButton>(btnId);

            Initialize(itemContainer, textId);
        }

        #endregion

        #region Ресурсы

        /// <summary>
        /// Возвращает глобальную позицию контейнера.
        /// </summary>
        public Vector2D ContainerWorldPosion
        {
            get
            {
                if (this.Container == null)
                    return Vector2D.Zero;

                return this.Container.GetTransformModel().WorldTransform.Position;
            }
        }

        /// <summary>
        /// Возвращает глобальную позицию кнопки.
        /// </summary>
        public Vector2D ButtonWorldPosion
        {
            get
            {
                // With no button or more than one button there is no single position, so zero is returned.
                if (Buttons == null || Buttons.Count() != 1)
                    return Vector2D.Zero;

                return Buttons.First().TransformModel.WorldTransform.Position;
            }
        }

        /// <summary>
        /// Текст для отображения.
        /// </summary>
        public string Text
        {
            set
            {
                if (TextObjects != null)
                {
                    foreach (var textObject in TextObjects)
                    {
                        textObject.TextRenderer.Text = value;
                        // The scale is refit after each text change so that longer text still fits
                        // its box.
                        Utils.FixTextScale(textObject);
                    }
                }
            }
        }


        /// <summary>
        /// Числовое значение для отображения
        /// </summary>
        public double NumberText
        {
            set
            {
                if (TextObjects == null)
                    return;

                foreach (var textObject in TextObjects)
                {
                    textObject.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(value);
                    Utils.FixTextScale(textObject);
                }
            }
        }

        /// <summary>
        /// Отображает ли итем.
        /// </summary>
        public bool Visible
        {
            set
            {
                if (Container != null)
                    Container.Visible = value;

                if (Buttons != null)
                {
                    foreach (var abstractButton in Buttons)
                    {
                        if (abstractButton != null)
                            abstractButton.Visible = value;
                    }
                }

                if (TextObjects != null)
                {
                    foreach (var textObject in TextObjects)
                    {
                        if (textObject != null)
                            textObject.Visible = value;
                    }
                }
            }
        }

        /// <summary>
        /// Доступно ли это итем.
        /// </summary>
        public bool Enable { get; set; }
        #endregion

        /// <summary>
        /// Содержит ссылку не следующее состояние.
        /// </summary>
        Evtero.Fsm.AbstractState nextState;
		

        /// <summary>
        /// РЕализует логику окончания.
        /// </summary>
        public void Dispose()
        {
            if (Buttons != null)
            {
                foreach (var but in Buttons)
                {
                    var btn = (SceneObject)but;
                    btn.TouchEvent -= ButtonOnTouchEvent;
                    btn.IsTouchable = false;
                }
            }
        }

        #region Поля

        /// <summary>
        /// Текущее состояние итема.
        /// </summary>
        public string CurrentState;

        #endregion


        /// <summary>
        /// Корневой объект итема раунда.
        /// </summary>
        public GameComponent Container;

        /// <summary>
        /// Кнопка итема раунда.
        /// </summary>
        protected IEnumerable<AbstractButton> Buttons;

        /// <summary>
        /// Содержит объекты с текстом. Диапазонное описание текста.
        /// </summary>
        protected IEnumerable<BitmapTextSceneObject> TextObjects;

        /// <summary>
        /// Список статейных мазин.
        /// </summary>
        List<BaseState> stateMachines;

        readonly List<AbstractState> enteredStates = new List<AbstractState>();

        /// <summary>
        /// Выставляет в состояние исходя из ключа.
        /// </summary>
        /// <param name="stateKey">Ключ состояния.</param>
        public void SetState(string stateKey)
        {
            if (stateMachines != null)
            {
                // One event instance is sent to every state machine of the item.
                var evt = new ParamEvent<string>(stateKey);
                foreach (var stateMachine in stateMachines)
                {

                    // nextState ends up holding the state found in the last machine visited, and
                    // EnterActionOnDone works on that one.
                    nextState = stateMachine.FindStateById<Evtero.Fsm.AbstractState>(stateKey);

                    if (nextState!=null) {
                        // Subscribing before SendEvent catches an enter action that finishes at
                        // once, but only if OnStateEntered already has a listener.
                        if (this.OnStateEntered != null && nextState.EnterAction !=null)
                        {
                            nextState.EnterAction.Done += this.EnterActionOnDone;
                            enteredStates.Add(nextState);
                        }

                        stateMachine.SendEvent(evt);
                        
                        this.CurrentState = stateKey;
                    }
                    else
                    {
                        // Ключ состояния - одно или несколько состояний, разделенных
                        // запятой или пробелами
                        var stateKeys = stateKey.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        SequenceState(stateKeys, stateMachine);
                    }

                }
            }
        }

        /// <summary>
        /// Выставляет последоватльность состояний в итеме.
        /// </summary>
        /// <param name="stateKeys">Ключи состояний.</param>
        public void SequenceState(params string[] stateKeys)
        {
            // Fewer than two keys form no sequence; a single key belongs in SetState.
            if (stateKeys == null || stateKeys.Length < 2)
            {
                return;
            }

            var stateMachine = Container.GetStateMachine();
            SequenceState(stateKeys, stateMachine);
        }

        private void SequenceState(string[] stateKeys, BaseState sm)
        {
            AbstractState prevAction = null;

            if (sm == null)
                return;

            // Описываем состояния
            foreach (var key in stateKeys)
            {
                // Если это не первое состояние
                if (prevAction != null)
                {
                    // Делаем обертку для предыдущего состояния
                    // и включить текущее состояние после окончания предыдущего
                    var sequenceActionWrapper = new SequenceActionWrapper(prevAction.EnterAction, sm, key);
                    sequenceActionWrapper.Done += this.WrapperOnDone;
                }
                
                // Находим текущее состояние
                prevAction = sm.FindStateById<AbstractState>(key);
                // CurrentState points at the last key as soon as the chain is set up;
                // WrapperOnDone then moves it through each key as it is reached.
                this.CurrentState = key;
            }

            // Уведомляем о окончании перехода в состояние
            if (this.OnStateEntered != null)
            {
                // OnStateEntered is raised only when the last key's enter action finishes, not
                // after each step.
                this.nextState = sm.FindStateById<AbstractState>(stateKeys.Last());
                if (this.nextState!=null && this.nextState.EnterAction !=null)
                {
                    this.nextState.EnterAction.Done += this.EnterActionOnDone;
                    enteredStates.Add(this.nextState);
                }
            }
            
            // Включает первое состояние
            sm.SendEvent(new ParamEvent<string>(stateKeys[0]));
        }

        private void WrapperOnDone(object sender, EventArgs eventArgs)
        {
            var wrapper = sender as SequenceActionWrapper;
            // Each wrapper is used once, so the handler is removed before the next state is sent.
            wrapper.Done -= this.WrapperOnDone;

            wrapper.SM.SendEvent(new ParamEvent<string>(wrapper.NextAction));
            this.CurrentState = wrapper.NextAction;
        }

        private void EnterActionOnDone()
        {
            // The check uses the current nextState field; every state subscribed since the last
            // completion is released.
            if (this.nextState !=null && this.nextState.EnterAction !=null)
            {

                this.nextState.EnterAction.Done -= this.EnterActionOnDone;
                foreach (var state in enteredStates)
                {
                    if (state.EnterAction != null) state.EnterAction.Done -= this.EnterActionOnDone;
                }
                enteredStates.Clear();

                if (this.OnStateEntered != null) this.OnStateEntered(this, EventArgs.Empty);
            }
        }        
    }
}
