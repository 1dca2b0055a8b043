namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    using System;

    using Evtero.Events;
    using Evtero.Input;
    using Evtero.Scene.V2;

    /// <summary>
    /// Конетейнер для передачи данных о состоянии ввода.
    /// </summary>
    public class TouchEventArgs : EventArgs
    {
        #region Свойства

        /// <summary>
        /// Состояние касания.
        /// </summary>
        public Touch Touch { get; private set; }

        #endregion

        /// <summary>
        /// Конструктор инсталирует состояние касания.
        /// </summary>
        public TouchEventArgs(Touch touch)
        {
            // Carries the touch that ended on the item, so handlers can read where it was
            // released.
            Touch = touch;
        }
    }
}
