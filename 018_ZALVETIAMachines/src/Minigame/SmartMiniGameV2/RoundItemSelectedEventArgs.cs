namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
	using System;

    /// <summary>
    /// Класс, описывающий параметры события выбора итема раунда.
    /// </summary>
    public class RoundItemSelectedEventArgs : EventArgs
    {
        #region Свойства

        /// <summary>
        /// Индекс выбранного итема.
        /// </summary>
        public int SelectedIndex { get; private set; }

        #endregion

        /// <summary>
        /// Конструктор для генерации ивента.
        /// </summary>
        /// <param name="selectedIndex">Индекс выбранного итема.</param>
        public RoundItemSelectedEventArgs(int selectedIndex)
        {
            // Round reports -1 here when a pick is counted without an item index, as when the
            // config sets IgnoreUserSelection.
            SelectedIndex = selectedIndex;
        }
    }
}
