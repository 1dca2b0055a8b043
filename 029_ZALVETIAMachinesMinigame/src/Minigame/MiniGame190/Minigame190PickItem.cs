namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame190
{
    using Evtero.Components;

    /// <summary>
    /// Компонент мини игры набора.
    /// </summary>
    public class MiniGame190PickItem
    {
        /// <summary>
        /// Возвращает или задает индекс элемента.
        /// </summary>
        public int ItemIndex { get; set; }

        /// <summary>
        /// Возвращает или задает индекс выбора.
        /// </summary>
        public int ChoiceIndex { get; set; }

        /// <summary>
        /// Возвращает или задает сумму выигрыша для компонента.
        /// </summary>
        public double WinAmount { get; set; }

        /// <summary>
        /// Возвращает или задает тип выигрыша для компонента.
        /// </summary>
        public int WinType { get; set; }

        /// <summary>
        /// Возвращает или задает выбрана ли ячейка.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Возвращает или устанавливает кнопку, для перехвата нажатий.
        /// </summary>
        public GameComponent Button { get; set; }
    }
}
