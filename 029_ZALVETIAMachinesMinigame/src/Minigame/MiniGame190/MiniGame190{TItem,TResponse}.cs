namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame190
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ZALVETIA.Machines.Shared;
    using MinigameEngine.Core.Messaging;
    using MinigameEngine.Infrastructure.Messaging;
    using MiniGamePluginV3;
    using Evtero.Components;
    using Evtero.Ext;
    using Evtero.Utils;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Machines;
    using Slots.Common.Plugin;
    using Slots.Common.Utils;

    /// <summary>
    /// Базовая версия мини игры "Набор".
    /// </summary>
    /// <typeparam name="TItem">Тип элемента коллекции.</typeparam>
    /// <typeparam name="TResponse">Тип ответа.</typeparam>
    public abstract class MiniGame190<TItem, TResponse> : MiniGamePluginV3<TResponse>
        where TItem : MiniGame190PickItem, new()
        where TResponse : BonusLevelResponse<Slot190BonusPrizeMessage>
    {
        /// <summary>
        /// Имя списка активных индексов.
        /// </summary>
        protected const string ActiveIndexesName = "activeIndexes";

        /// <summary>
        /// Имя списка неактивных индексов.
        /// </summary>
        private const string InactiveIndexesName = "inactiveIndexes";

        /// <summary>
        /// Имя списка пропущеных индексов.
        /// </summary>
        private const string MissedIndexes = "missedIndexes";

        /// <summary>
        /// Имя свойства хранящего информацию о типе выигрыша.
        /// </summary>
        protected const string WinTypeName = "winType";

        /// <summary>
        /// Имя свойства хранящего информацию о типе выигрыша (но только для не выбранных элементов).
        /// </summary>
        private const string DimTypeName = "dimType";

        /// <summary>
        /// Имя свойства хранящего информацию о выигрышированной сумме.
        /// </summary>
        private const string WinAmountName = "winAmount";

        /// <summary>
        /// Имя свойства хранящего информацию об уровне.
        /// </summary>
        protected const string LevelName = "level";

        /// <summary>
        /// Ключ состояния проигрывания звука в начале мини игры.
        /// </summary>
        private const string StartSoundKey = "startSoundState";

        /// <summary>
        /// Значения свойства <see cref="WinTypeName"/>, для случая выигрыша монет с возможностью выбрать еще раз.
        /// </summary>
        private const int CoinsAndPickAgainWinType = 0;

        /// <summary>
        /// Значения свойства <see cref="WinTypeName"/>, для случая выигрыша монет.
        /// </summary>
        private const int CoinsWinType = 1;

        /// <summary>
        /// Элемент с которого начинаются индексы выигрышей.
        /// </summary>
        private const int JackpotOffsetWinType = 2;

        /// <summary>
        /// Индекс первого раунда мини игры.
        /// </summary>
        private const int MainRoundIndex = 0;

        /// <summary>
        /// Общее кол-во элементов в мини игре.
        /// </summary>
        private const int TotalItemsCount = 10;

        /// <summary>
        /// Кол-во элементов на одном уровне.
        /// </summary>
        private const int LevelItemsCount = 5;

        /// <summary>
        /// Кол-во выборов игрока.
        /// </summary>
        protected int PickCount;

        /// <summary>
        /// Список элементов.
        /// </summary>
        private readonly IList<TItem> _items = new List<TItem>(TotalItemsCount);

        /// <summary>
        /// Smart-обертка для проигрывания звука клика элементов.
        /// </summary>
        private ISoundPlayerWrapper _itemClickSound;

        /// <summary>
        /// Возвращает конфигурацию ассоциации идентификатора бонуса в сдвиг эдементов.
        /// </summary>
        protected IDictionary<int, int> BonusIdToItemOffset { get; } =
            new Dictionary<int, int>
            {
                { 18, 0 },
                { 19, LevelItemsCount }
            };

        /// <summary>
        /// Возвращает конфигурацию ассоциации идентификатора бонуса в уровень.
        /// Обязателен к перегрузке в тому, кто реализует.
        /// </summary>
        protected virtual IDictionary<int, int> BonusIdToLevel { get; } =
            new Dictionary<int, int>
            {
                { 18, 1 },
                { 19, 2 }
            };

        /// <summary>
        /// Возвращает конфигурацию ассоциации идентификатора бонуса и кол-ва выбранных элементов.
        /// </summary>
        protected IDictionary<int, int> BonusIdToMaxPicks { get; } =
            new Dictionary<int, int>
            {
                { 18, 2 },
                { 19, 3 }
            };

        /// <summary>
        /// Активные индексы.
        /// </summary>
        protected IList<int> ActiveIndexes;

        /// <summary>
        /// Неактивные индексы.
        /// </summary>
        protected IList<int> InacitveIndexes;

        /// <summary>
        /// Возвращает сдвиг элементов.
        /// </summary>
        protected virtual int ItemsOffset
        {
            get { return BonusIdToItemOffset[ProgressBonusId]; }
        }

        /// <summary>
        /// Возвращает уровень бонуса.
        /// </summary>
        protected int Level
        {
            get { return BonusIdToLevel[ProgressBonusId]; }
        }

        /// <summary>
        /// Возвращает максимально возможное кол-во выбранных элементов.
        /// </summary>
        protected virtual int MaxPicks
        {
            get { return BonusIdToMaxPicks[ProgressBonusId]; }
        }

        /// <summary>
        /// Возвращает список выбранных элементов.
        /// </summary>
        private IEnumerable<TItem> SelectedItems
        {
            get { return _items.Where(i => i.IsSelected); }
        }

        /// <summary>
        /// Возвращает список не выбранных элементов.
        /// </summary>
        private IEnumerable<TItem> UnselectedItems
        {
            get { return _items.Where(i => !i.IsSelected); }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MiniGame190{TItems,TResponse}"/>.
        /// </summary>
        /// <param name="gameService">Игровые сервисы.</param>
        /// <param name="startParams">Параметры запуска.</param>
        /// <param name="game">Игра.</param>
        public MiniGame190(
            IGameService gameService,
            MinigameStartParams startParams,
            SlotsGame game) :
            base(
                startParams.GameId,
                startParams.SubGameId,
                gameService,
                startParams,
                game)
        {
        }

        /// <inheritdoc/>
        protected override void CreateCore(
            TResponse startGameMessage,
            MinigameEngine.Infrastructure.Configuration.MiniGameConfiguration gameConfig,
            int initialRoundId = 0)
        {
            // Offset 0 gives active 0..4 and inactive 5..9; offset 5 gives active 5..9 and
            // inactive 0..4. Other offsets would make the two ranges overlap or go out of 0..9.
            ActiveIndexes = Enumerable.Range(ItemsOffset, LevelItemsCount).ToList();
            InacitveIndexes = Enumerable.Range(LevelItemsCount - ItemsOffset, LevelItemsCount).ToList();
            // Items must exist before base.CreateCore, which can restore or start the round and
            // read _items.
            CreateItems();
            base.CreateCore(startGameMessage, gameConfig, initialRoundId);
        }

        private void CreateItems()
        {
            // Only the active level's five items are created; ChoiceIndex 0..4 is what the server
            // gets, and ItemIndex is the scene-wide index.
            for (var i = 0; i < LevelItemsCount; i++)
            {
                var item = new TItem { ChoiceIndex = i, ItemIndex = ItemsOffset + i };
                _items.Add(item);
            }
        }

        /// <inheritdoc/>
        public override void Initialize()
        {
            // A missing sound node leaves the wrapper null, which is why Play is null-conditional.
            _itemClickSound = Utils.GetSound(Scene.FindById<GameComponent>("item_click_sound")).ToSoundWrapper();

            foreach (var item in _items)
            {
                InitializeItem(item);
            }
        }

        /// <summary>
        /// Инициализирует отдельный элемент выборки.
        /// </summary>
        /// <param name="item">Инициализируемый элемент.</param>
        protected abstract void InitializeItem(TItem item);

        /// <summary>
        /// Инициализирует отработку кликов по кнопке элемента.
        /// </summary>
        /// <param name="item">Элемент меню, которому инициализируется кнопка нажатия.</param>
        protected void ProcessButtonClick(TItem item)
        {
            // All buttons are locked until the server answers; CreateWinMessage unlocks only the
            // unselected ones, and only when the round continues.
            PickCount++;
            item.IsSelected = true;
            _items.ForEach(
                i => i.Button.SetIsTouchable(false));

            SendSelectionRequestAsync(item.ChoiceIndex);
            _itemClickSound?.Play();
        }

        /// <inheritdoc/>
        protected override void InitializeStartMessage(IRoundMessage initMessage, TResponse response)
        {
            // Resets the pick count for a fresh start; on restore CreateRestoreMessages sets it
            // again afterwards from the server choices.
            PickCount = 0;
            initMessage.SetValue(ActiveIndexesName, ActiveIndexes);
            initMessage.SetValue(StartSoundKey, $"play_{Level}");
            initMessage.SetValue(LevelName, $"lvl_{Level}");
            initMessage.SetValue(InactiveIndexesName, InacitveIndexes);
        }

        private void UpdatePickItems(BonusLevelResponse<Slot190BonusPrizeMessage> response)
        {
            // Each response list is null-tolerant, and only the shortest length is used, so
            // entries without a matching prize or icon are skipped.
            var pickCount = response.userChoices?.Count ?? 0;
            var iconsCount = response.icons?.Count ?? 0;
            var prizesCount = response.bonusGamePrizes?.Length ?? 0;
            var count = Math.Min(Math.Min(pickCount, iconsCount), prizesCount);
            for (var i = 0; i < count; i++)
            {
                var choiceIndex = response.userChoices[i];
                // First throws if the server sends a choice outside 0..4.
                var item = _items.First(e => e.ChoiceIndex == choiceIndex);
                item.WinAmount = response.bonusGamePrizes[i];
                // Every pick is typed with the current response's IsLast, so on the last response
                // all earlier coin picks also become CoinsWinType.
                item.WinType =
                    GetWinState(
                        response.IsLast(),
                        response.GetPrizeMessage(p => p.id == (int)response.icons[i]));
            }
        }

        /// <inheritdoc/>
        protected override INextRoundMessage CreateRestoreMessages(TResponse response)
        {
            var restorePickesMessage = new RoundMessage(MessageResult.RestorePickesState);
            var startBonusMessage = new RoundMessage(MessageResult.StartBonus);
            // The start message is built before items are updated so that the index lists and
            // level are in place for the restore.
            InitializeStartMessage(startBonusMessage, response);
            UpdatePickItems(response);
            var choices = response.userChoices ?? new List<int>();
            PickCount = choices.Count;
            var selectedItems = _items.Where(i => choices.Contains(i.ChoiceIndex)).ToList();
            selectedItems.ForEach(i => i.IsSelected = true);
            var selectedIndexes = selectedItems.Select(i => i.ItemIndex).ToList();
            var winTypes = selectedItems.Select(i => i.WinType).ToList();
            var winAmounts = selectedItems.Select(i => FormatWinAmount(i.WinAmount)).ToList();
            restorePickesMessage.SetValue("selectedIndexes", selectedIndexes);
            SetSelectedItemWinTypes(restorePickesMessage, winTypes);
            restorePickesMessage.SetValue(WinAmountName, winAmounts);
            // When a restore happens after picks, the start sound is muted and a PrizeShowState is
            // queued before the restored picks.
            if (choices.Count > 0)
            {
                startBonusMessage.SetValue(StartSoundKey, "default");
                RestoreMessages.Add(new RoundMessage(MessageResult.PrizeShowState));
            }

            RestoreMessages.Add(restorePickesMessage);
            // Restore always resumes at round 0 with the start message; the queued RestoreMessages
            // follow.
            return new NextRoundMessage(0, startBonusMessage);
        }

        /// <inheritdoc/>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(TResponse response, int selection)
        {
            var winAmountMessage = CreateWinMessage(response, selection);

            yield return winAmountMessage;

            // Not last: show the prize and wait for another pick. Last: the finish and popup
            // messages follow.
            if (!response.IsLast())
            {
                yield return new RoundMessage(MessageResult.PrizeShowState);
                yield break;
            }

            yield return CreateFinishMessage();
            yield return CreateFinalPopupMessage();
            // Runs only when the enumeration reaches this point, i.e. after the caller has
            // consumed the popup message.
            NotifyBonusCompleted();
        }

        /// <summary>
        /// Уведовляет об окончании бонуса.
        /// </summary>
        protected virtual void NotifyBonusCompleted()
        {
            SendProgressiveCompletedEvent();
        }

        /// <summary>
        /// Создает сообщение с информацией о пришедшем выигрыше.
        /// </summary>
        /// <param name="response">Ответ сервера.</param>
        /// <param name="selection">Выбранный игроком вариант.</param>
        /// <returns>Сообщение с информацией о пришедшем выигрыше.</returns>
        private IMessageCore CreateWinMessage(
            BonusLevelResponse<Slot190BonusPrizeMessage> response,
            int selection)
        {
            var fillMessage = new RoundMessage(MessageResult.PrizeReceivedState);
            UpdatePickItems(response);
            // The item comes after UpdatePickItems so that its WinType and WinAmount reflect this
            // response.
            var item = _items.First(i => i.ChoiceIndex == selection);
            fillMessage.SetValue("selectedIndexes", item.ItemIndex);
            fillMessage.SetValue(WinAmountName, FormatWinAmount(item.WinAmount));
            SetSelectedItemWinType(fillMessage, item.WinType);
            if (!response.IsLast())
            {
                UnselectedItems.ForEach(
                    i => i.Button.SetIsTouchable(true));
            }

            return fillMessage;
        }

        /// <summary>
        /// Указывает тип выигрыша для выбранного элемента.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="winType">Тип выигрыша.</param>
        /// <typeparam name="T">Тип выигрыша.</typeparam>
        protected virtual void SetSelectedItemWinType<T>(RoundMessage message, T winType)
        {
            message.SetValue(WinTypeName, winType);
        }

        /// <summary>
        /// Указывает типы выигрыша для выбранных элементов.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="winTypes">Типы выигрыша.</param>
        /// <typeparam name="T">Тип выигрыша.</typeparam>
        protected virtual void SetSelectedItemWinTypes<T>(RoundMessage message, IList<T> winTypes)
        {
            message.SetValue(WinTypeName, winTypes);
        }

        /// <summary>
        /// Создает сообщение окончания раунда.
        /// </summary>
        /// <returns>Сообщение окончания раунда.</returns>
        private IMessageCore CreateFinishMessage()
        {
            var endMessage = new RoundMessage(MessageResult.BonusSummaryReceivedState);
            var dimItems = UnselectedItems.ToList();
            // Jackpot items (WinType >= 2) keep their type; only coin items can be shown as
            // pick-again.
            var dimItemsToRandomPick = dimItems.Where(i => i.WinType < JackpotOffsetWinType).ToList();

            // Picks left unused; for example, MaxPicks 3 with PickCount 1 marks up to two
            // unselected coin items as pick-again.
            AddRandomPickAgainIndexes(dimItemsToRandomPick, MaxPicks - PickCount);

            endMessage.SetValue(LevelName, $"lvl_{Level}_end");
            var winTypes = dimItems.Select(i => i.WinType).ToList();
            SetNotSelectedItemsWinType(endMessage, winTypes);
            endMessage.SetValue(MissedIndexes, dimItems.Select(el => el.ItemIndex).ToList());
            endMessage.SetValue(
                WinAmountName,
                dimItems.Select(item => FormatWinAmount(item.WinAmount)).ToList());
            return endMessage;
        }

        /// <summary>
        /// Устанавливает тип выигрыша для оставшихся неиспользованных элементов.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="winTypes">Типы выигрыша для неиспользованных элементов.</param>
        /// <typeparam name="T">Тип выигрыша.</typeparam>
        protected virtual void SetNotSelectedItemsWinType<T>(RoundMessage message, IList<T> winTypes)
        {
            message.SetValue(DimTypeName, winTypes);
        }

        /// <summary>
        /// Создает сообщение окончания игры.
        /// </summary>
        /// <returns>Сообщение окончания игры.</returns>
        private IMessageCore CreateFinalPopupMessage()
        {
            var endMessage = new RoundMessage(MessageResult.StartBonus);

            // Fractions are dropped before the total is shared, so the value shared and the value
            // shown are the same whole number.
            var totalWinAmount = Math.Truncate(SelectedItems.Sum(i => i.WinAmount));
            ShareTotalWin = Convert.ToInt64(totalWinAmount);
            endMessage.SetValue(
                WinAmountName,
                totalWinAmount.ToCommaSeparatedString());
            // Jumps straight to the engine's last round, where the total-win popup is shown.
            return new NextRoundMessage(MiniGameEngine.LastRoundIndex, endMessage);
        }

        /// <summary>
        /// Преобразует сумму выигрыша в строку с форматированием.
        /// </summary>
        /// <param name="value">Сумма выигрыша.</param>
        /// <returns>Отформатированный сумму выигрыша.</returns>
        private string FormatWinAmount(double value)
        {
            return value.ToShortenedString(3);
        }

        /// <summary>
        /// Приводит событие выигрыша к числу.
        /// </summary>
        /// <param name="isLast">В конце выборки.</param>
        /// <param name="message">Подарок.</param>
        /// <returns>Числовое представление события выигрыша.</returns>
        protected virtual int GetWinState(bool isLast, Slot190BonusPrizeMessage message)
        {
            // Stays -1 for any prize type other than Money or Progressive.
            var winType = -1;

            switch (message.type)
            {
                case BonusPrizeType.Money:
                    // Coins on a non-final pick mean another pick follows.
                    winType = isLast ? CoinsWinType : CoinsAndPickAgainWinType;
                    break;
                case BonusPrizeType.Progressive:
                    // For example, jackpotId 1 gives winType 3; that is why types below 2 are
                    // coins.
                    winType = JackpotOffsetWinType + message.jackpotId;
                    break;
            }

            return winType;
        }

        /// <summary>
        /// Ставит так чтобы случайно не выигрышанные элементы (но те которые помечены как winType = 0)
        /// </summary>
        /// <param name="dimItems">Элементы с не выставленной типом winType</param>
        /// <param name="pickAgainCount">Количество элементов которое выставить в ожидании доигрываниия (winType = 0).</param>
        protected virtual void AddRandomPickAgainIndexes(IList<TItem> dimItems, int pickAgainCount)
        {
            var rand = new Random();
            var indexes = new List<int>();
            // Caps the count at the number of items, so the distinct-index loop below always ends;
            // zero or negative counts do nothing.
            pickAgainCount = Math.Min(pickAgainCount, dimItems.Count);
            while (pickAgainCount-- > 0)
            {
                int indexAdd;
                do
                {
                    indexAdd = rand.Next(0, dimItems.Count);
                }
                while (indexes.Contains(indexAdd));

                indexes.Add(indexAdd);
                dimItems[indexAdd].WinType = 0;
            }
        }
    }
}
