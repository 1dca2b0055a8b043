namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
	using System;

	using Evtero.Components;
	using Evtero.Scene.V2;
	using Evtero.Scene.V2.Widgets;
	using Evtero.Xml;

    using ReelsEngine;
    using ReelsEngine.V2ToV3Migration;

	using Slots.Common;
	using Slots.Common.API.Model.Machine;
	using XLog;

    /// <summary>
    /// Описывает раунд имеющий в конфигурационном файле описано действие по определению достижения лимита попыток.
    /// </summary>
    public abstract class RoundWithFail : Round
    {
        #region поля

        /// <summary>
        /// Содержит количество попыток.
        /// </summary>
        protected int m_failCount = 0;

        #endregion

        #region Свойства

        /// <summary>
        /// Максимальное количество попыток.
        /// </summary>
        public int MaxFailCount { get; set; }

        /// <summary>
        /// Содержит идентификатор контейнера выбора попытки.
        /// </summary>
        public string FailPattern { get; set; }

        /// <summary>
        /// Содержит идентификатор состояния попытки.
        /// </summary>
        public string FailStatePattern { get; set; }

        #endregion

        #region Методы

        /// <summary>
        /// Конструктор для раунда.
        /// </summary>
        /// <param name="game">Ссылка на игру.</param>
        /// <param name="path">Путь к конфигурационному файлу.</param>
        /// <param name="config">Xml конфигурационный файл.</param>
        protected RoundWithFail(SlotsGame game, string path, XmlNode config)
            : base(game, path, config, 1, ConfigReaderType.RoundWithFail)
        {
            // DataWithFails is read from a reader the base built with
            // ConfigReaderType.RoundWithFail, and this round always has id 1.
            MaxFailCount = this.m_configReader.DataWithFails.MaxFailCount;
            FailPattern = this.m_configReader.DataWithFails.FailPattern;
            FailStatePattern = this.m_configReader.DataWithFails.FailStatePattern;
        }

        /// <summary>
        /// Вызывается после окончания последней попытки.
        /// </summary>
        protected void OnLastSelectionCompleted(object sender, EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= OnLastSelectionCompleted;
            // The handler is removed first so that later state entries on the same item do not
            // report the finish again; sender must be a RoundItem.
            OnFinishAnimationCompleted();
        }

        #endregion
    }

}
