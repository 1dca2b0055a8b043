namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame190
{
    using System;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Ext;
    using Evtero.Utils;
    using Evtero.Scene.V3;

    /// <summary>
    /// Элемент бонусной игры.
    /// </summary>
    public class Minigame190JackpotPanelItem
    {
        /// <summary>
        /// Кол-во элементов, необходимое для выигрыша.
        /// </summary>
        private readonly int _itemsToWin;

        /// <summary>
        /// Длительность наложения анимаций в миллисекундах.
        /// </summary>
        private readonly int _dualAnimOverlayDuration;

        /// <summary>
        /// Возвращает кол-во заполненных элементов.
        /// </summary>
        public int FilledItems { get; private set; }

        /// <summary>
        /// Возвращает или задает панель отображения текущего джекпота.
        /// </summary>
        public ControlNode PanelObject { get; set; }

        /// <summary>
        /// Возвращает или задает панель отображения величины выигрыша.
        /// </summary>
        public BitmapTextNode PanelTextObject { get; set; }

        /// <summary>
        /// Возвращает или задает объект анимации обновления джекпота.
        /// </summary>
        public ControlNode PanelAnimObject { get; set; }
        
        /// <summary>
        /// Возвращает идентификатор джекпота.
        /// </summary>
        public int JackpotId { get; }

        /// <summary>
        /// Возвращает размер выигрыша.
        /// </summary>
        public long WinAmount { get; private set; }

        /// <summary>
        /// Возвращает признак того, что выигрыш полный.
        /// </summary>
        public bool IsWin => FilledItems >= _itemsToWin;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Minigame190JackpotPanelItem"/>.
        /// </summary>
        /// <param name="jackpotId">Идентификатор джекпота.</param>
        /// <param name="itemsToWin">Кол-во элементов, необходимое для выигрыша.</param>
        /// <param name="filledItems">Начальное кол-во заполненных элементов.</param>
        /// <param name="dualAnimOverlayDuration">Через сколько наложить анимацию</param>
        public Minigame190JackpotPanelItem(
            int jackpotId,
            int itemsToWin,
            int filledItems = 0,
            int dualAnimOverlayDuration = 1000)
        {
            JackpotId = jackpotId;
            _itemsToWin = itemsToWin;
            FilledItems = filledItems;
            _dualAnimOverlayDuration = dualAnimOverlayDuration;
        }

        /// <summary>
        /// Увеличивает кол-во заполненные элементы.
        /// </summary>
        public void Increment()
        {
            // Saturates at _itemsToWin, so repeated calls never push the state event past the last
            // item.
            if (FilledItems < _itemsToWin)
            {
                FilledItems++;
            }
        }

        /// <summary>
        /// Создает действие для обновления кол-ва заполненных элементов.
        /// </summary>
        /// <returns>Действие заполнения джекпота.</returns>
        public AbstractIntervalAction GetIncrementAction()
        {
            // The count is incremented when the action is created, not when it runs, so creating
            // an action that is never run still advances FilledItems.
            Increment();
            return PanelObject != null ? 
                PanelObject.PostStateMachineEventAndWait($"item_{FilledItems}") :
                (AbstractIntervalAction)new EmptyIntervalAction(0);
        }

        /// <summary>
        /// Устанавливает размер выигрыша.
        /// </summary>
        /// <param name="winAmount">Размер выигрыша.</param>
        public void SetWinAmount(long winAmount)
        {
            WinAmount = winAmount;
            if (PanelTextObject != null)
            {
                PanelTextObject.TextRenderer.Text = WinAmount.ToCommaSeparatedString();
            }
        }

        /// <summary>
        /// Создает действик обновления выигрыша.
        /// </summary>
        /// <param name="winAmount">Размер выигрыша.</param>
        /// <returns>Действий обновления выигрыша.</returns>
        public AbstractIntervalAction GetUpdateAction(long winAmount)
        {
            // PanelAnimObject must be set; unlike the other panel nodes it is not null-checked.
            var animateAction = PanelAnimObject.PostStateMachineEventAndWait("anim");
            // The text changes this many ms before the animation ends. For example, a 1500 ms
            // animation with 1000 ms overlap updates the text at 500 ms; shorter animations update
            // it at once.
            var updateAmount = Math.Max(
                animateAction.DurationInMilliseconds - _dualAnimOverlayDuration,
                0);
            return new ParallelInterval(
                animateAction,
                new SequenceInterval(
                    new EmptyIntervalAction(updateAmount),
                    new FuncIntervalAction(
                        () => SetWinAmount(winAmount))));
        }
    }
}
