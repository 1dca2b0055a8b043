namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    using System;
    using System.Collections.Generic;
    using ZALVETIA.Machines.Sound;
    using Evtero.Actions;
    using Evtero.Components;
    using Evtero.Events;
    using Evtero.Fsm;
    using Evtero.Scene.V2;
    using Evtero.Scene.V2.Widgets;
    using ReelsEngine;
    using ReelsEngine.V2ToV3Migration;
    using XLog;

    /// <summary>
    /// Содержит состояния итемов.
    /// </summary>
    public class RoundItemState
    {
        /// <summary>
        /// Класс описыающий состояние итема.
        /// </summary>
        public RoundItemState()
        {
        }

        /// <summary>
        /// Содержит ключ состояния.
        /// </summary>
        public string StateKey { get; set; }

        /// <summary>
        /// Содержит ключ звука свзанного с этим состоянием.
        /// </summary>
        public string Sound { get; set; }

        /// <summary>
        /// Содержит значение состояния = текст приза, приз.
        /// </summary>
        public long StateValue { get; set; }

        /// <summary>
        /// Состояние, которые включаются перед текущим
        /// </summary>
        public List<RoundItemState> BeforeStates;

        /// <summary>
        /// Состояние, которые включаются после текущего
        /// </summary>
        public List<RoundItemState> AfterStates;

    }




    /// <summary>
    /// Обертка для состояний, с помощью которой реализуется последоватльность состояний.
    /// </summary>
    public class SequenceActionWrapper
    {
        #region Свойства

        /// <summary>
        /// Блочный мазина.
        /// </summary>
        public BaseState SM
        {
            get
            {
                return this._sm;
            }
        }

        /// <summary>
        /// Состояние, которое будет активированно после выполнения текущего.
        /// </summary>
        public string NextAction
        {
            get
            {
                return this._nextAction;
            }
        }

        #endregion

        #region Ивенты

        /// <summary>
        /// Привязка ивента завершения блочного состояния.
        /// </summary>
        public event EventHandler Done;

        /// <summary>
        /// Генерация события выполнения блочного состояния.
        /// </summary>
        protected virtual void OnDone()
        {
            // The wrapper detaches itself first, so it raises Done at most once even if the action
            // finishes again.
            this._action.Done -= this.OnDone;

            // Copying to a local keeps the null check and the call on the same delegate.
            EventHandler handler = this.Done;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Конструктор для обертки.
        /// </summary>
        /// <param name="action">Предшествуюшее состояние.</param>
        /// <param name="sm">Блочный мазина.</param>
        /// <param name="nextAction">Следующее состояние.</param>
        public SequenceActionWrapper(AbstractAction action, BaseState sm, string nextAction)
        {
            this._action = action;
            // Subscribing here lets the action's Done list keep the wrapper alive until it fires,
            // so callers need not hold it.
            this._action.Done += this.OnDone;
            this._sm = sm;
            this._nextAction = nextAction;
        }

        /// <summary>
        /// Содержит состояние, которое привязано к ивенту.
        /// </summary>
        private readonly AbstractAction _action;

        /// <summary>
        /// Содержит блочный мазину.
        /// </summary>
        private readonly BaseState _sm;

        /// <summary>
        /// Содержит следующее состояние.
        /// </summary>
        private readonly string _nextAction;
    }


}
