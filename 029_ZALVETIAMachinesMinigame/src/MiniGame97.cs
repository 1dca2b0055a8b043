/*
 * Runs a pick game over 16 items, turning each server response into scene messages through a
 * swappable converter delegate. A normal pick yields an accept message and then a win or lose
 * message. A negative level amount switches the converter to an auto mode, which keeps requesting
 * random unpicked items until a pick without a positive amount switches it back. The picked and
 * unpicked index lists are shared by user picks, automatic picks and the final dimming message. On
 * restore, earlier choices are replayed through the same converter, and _isRestored suppresses new
 * requests until OnRoundReady clears it and starts the round.
 */
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Actions;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// PICK THE JARS/BOTTLES
    /// </summary>
    public class MiniGame97 : MiniGamePluginV3.MiniGamePluginV3
    {
        #region Consts

        /// <summary>
        /// Количество всех банок
        /// </summary>
        private const int PICKS_MAX_COUNT = 16;

        /// <summary>
        /// Key under which GetLoseMessage stores response.failsCount.
        /// </summary>
        private const string FAILS_COUNT = "FailsCount";

        /// <summary>
        /// Ключ коллекции индексов "обесцвеченных" элементов.
        /// </summary>
        private const string DIMMED_INDEXES = "DimmedIndexes";

        /// <summary>
        /// Ключ коллекции имен состояний "обесцвеченных" элементов. 
        /// Например, dim_win, dim_lose, dim_ghost
        /// </summary>
        private const string DIMMED_STATES = "DimmedStates";

        /// <summary>
        /// Key for the icon values of unpicked items, kept parallel to DIMMED_INDEXES and
        /// DIMMED_STATES.
        /// </summary>
        private const string DIMMED_VALUES = "Dimmed_Values";

        /// <summary>
        /// Key of the dynamic action that resets the flying particle objects.
        /// </summary>
        private const string RESET_PARTICLE_KEY = "ResetParticle";

        /// <summary>
        /// Scene object ids whose particle children get reset: win and ghost messages reset only
        /// the win set, and lose messages reset both.
        /// </summary>
        private const string WIN_FLYING_PARTICLES = "win_flying_particles";

        private const string LOSE_FLYING_PARTICLES = "lose_flying_particles";
        #endregion

        /// <summary>
        /// Set per phase: GetJarsMessages for normal picks and GetJarsAutoGameMessages while the
        /// auto game runs. It is reassigned from inside the iterators, so a swap takes effect for
        /// the next response.
        /// </summary>
        private Func<BonusLevelResponse, IEnumerable<IMessageCore>> Converter;
        private readonly Random _rnd = new Random();
        /// <summary>
        /// Indices already picked, in pick order. It is used to reject repeat clicks and to find
        /// the items to dim at the end.
        /// </summary>
        private readonly List<int> _selectedItems = new List<int>();
        /// <summary>
        /// Four fixed groups of four item indices, which together cover 0 through 15 once each. The
        /// group holding an item decides its colour index.
        /// </summary>
        private readonly List<List<int>> _itemColors = new List<List<int>>();
        /// <summary>
        /// Shrinks on each pick and on each random draw, so automatic picks never repeat an index.
        /// </summary>
        private readonly List<int> _unselectedItems = Enumerable.Range(0, PICKS_MAX_COUNT).ToList(); // Список индексов не выбранных элементов
        /// <summary>
        /// True while replayed restore messages are built and until the round is ready. While set,
        /// it blocks automatic selection requests.
        /// </summary>
        private bool _isRestored;

        public MiniGame97(IGameService gameService, MinigameStartParams startParams, SlotsGame game) : base(1, 97, gameService, startParams, game)
        {
            _itemColors.Add(new List<int> { 1, 3, 6, 10 });
            _itemColors.Add(new List<int> { 2, 5, 11, 14 });
            _itemColors.Add(new List<int> { 0, 4, 9, 15 });
            _itemColors.Add(new List<int> { 7, 8, 12, 13 });
        }

        /// <summary>
        /// Sets the pick count and the normal converter before the base class builds the start
        /// message.
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.Picks = PICKS_MAX_COUNT;
            Converter = GetJarsMessages;
            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            Converter = GetJarsMessages;
            var init = new RoundMessage(MessageResult.New)
            {
                Result = MessageResult.Started,
                Picks = PICKS_MAX_COUNT,
            };
            var userChoices = bonusMessage.userChoices;
            if (userChoices != null && userChoices.Count > 0)
            {
                _isRestored = true;
                var amount = 0.0;
                // Example with choice amounts 5, -1, 0, 0, 3: the running totals are 5, 5, 5, 5, 8
                // and the fail counts are 0, 0, 0, 1, 1. A zero right after a negative amount ends
                // an auto game and is not counted as a fail.
                var failsCount = 0;
                var isPrevAmountNegative = false;
                for (var i = 0; i < userChoices.Count; i++)
                {
                    // Here icons is indexed by choice order, so it must hold at least as many
                    // entries as userChoices.
                    var message = new BonusLevelResponse {levelAmount = bonusMessage.icons[i], userSelection = userChoices[i]};
                    if (message.levelAmount < 0)
                    {
                        isPrevAmountNegative = true;
                    }
                    else
                    {
                        amount += message.levelAmount;
                    }
                    // Negative amounts are never added, so the replayed total only grows with
                    // wins.
                    message.amount = (long)amount;
                    if ((int) message.levelAmount == 0)
                    {
                        if (!isPrevAmountNegative)
                        {
                            failsCount++;
                        }
                        isPrevAmountNegative = false;
                    }
                    message.failsCount = failsCount;
                    // Replaying through Converter also replays the converter switches, so a
                    // restored ghost start sends the following choices through auto-game handling.
                    foreach (var messageCore in Converter(message))
                    {
                        RestoreMessages.Add(messageCore);
                    }
                }
            }
            // Round 1 starts from this init message, while the replayed messages wait in
            // RestoreMessages.
            return new NextRoundMessage(1, init);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            // Delegates to whichever converter the current phase has set; localSelection is not
            // used.
            return Converter(response);
        }

        private IEnumerable<IMessageCore> GetJarsMessages(BonusLevelResponse response)
        {
            return GetJarsMessages(response, false);
        }

        /// <summary>
        /// The method is a lazy iterator, so the list updates and the converter switch happen only
        /// as the caller enumerates. The accept message comes first, then one outcome message
        /// chosen by the sign of levelAmount, and, if the bonus is closed, the dimming message and
        /// the finish round.
        /// </summary>
        private IEnumerable<IMessageCore> GetJarsMessages(BonusLevelResponse response, bool isAutoGame)
        {
            var userSelection = response.userSelection;
            _selectedItems.Add(userSelection);
            _unselectedItems.Remove(userSelection);
            yield return new RoundMessage(isAutoGame ? MessageResult.AutoGameStarted : MessageResult.StartGameAccept)
            {
                SelectionArgs = GetSelectionArgs(response.userSelection),
            };

            // A negative amount starts the auto game. Queued messages are cleared, the converter
            // switches, and the first random pick is requested unless a restore is being replayed.
            if (response.levelAmount < 0) // GHOST_STARRED
            {
                StopMessagesQueue();
                ClearMessagesQuery();
                yield return GetBigWinMessage(response);
                Converter = GetJarsAutoGameMessages;
                if (!_isRestored)
                    SendSelectionRequestAsync(GetRandomIndex());
            }
            else if (response.levelAmount > 0) // WIN
            {
                yield return GetWinMessage(response, isAutoGame);
            }
            else // FAIL, GHOST_STOPPED
            {
                yield return GetLoseMessage(response, isAutoGame);
            }

            // Checked after the outcome message, so the last pick still animates before the
            // closing messages.
            if (BonusGameState == BonusState.Closed)
            {
                StopMessagesQueue();
                ClearMessagesQuery();
                yield return GetFinalMessage(response);
                // Jumps to the last round, passing the formula text built by GetFormula.
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response, GetFormula(response)));
            }
        }

        private IEnumerable<IMessageCore> GetJarsAutoGameMessages(BonusLevelResponse response)
        {
            /*
                Хоть это авто игра, но мы передаем ей в "рестор" сообщения, которые относятся к обычной игре. 
                Эти сообщения нужны для того, чтоб получить все анимации как в обычной игре.
                Для этого они изменяют цвет, включают свечения и прочие анимации.
             */
            foreach (var messageCore in GetJarsMessages(response, true))
            {
                yield return messageCore;
            }
            // A positive result requests the next random pick. Anything else ends the auto game,
            // restores the normal converter and yields a New message.
            if (response.levelAmount > 0) // WIN
            {
                if (!_isRestored)
                    SendSelectionRequestAsync(GetRandomIndex());
            }
            else // FAIL, GHOST_STOPPED ( ЗАКОНЧИЛАСЬ АВТОИГРА )
            {
                StopMessagesQueue(false);
                Converter = GetJarsMessages;
                yield return new RoundMessage(MessageResult.New);
            }
        }

        private IMessageCore GetFinalMessage(BonusLevelResponse response)
        {
            // В конце находим все банки на которые не кликнул игрок и растушевываем их
            // Отправляем сообщение дополнительным полем с индексами не выбранных банок. 
            var message = new RoundMessage(MessageResult.New)
            {
                Result = MessageResult.BonusFinished,
                TotalWin = (long)(int) response.amount
            };

            var indexes = new List<int>(PICKS_MAX_COUNT - _selectedItems.Count);
            var dimmedStates = new List<string>(indexes.Capacity);
            var dimmedValues = new List<long>(indexes.Capacity);
            // Example: icons 3, 0, -1 with only item 0 picked give indexes 1, 2, states dim_lose,
            // dim_ghost and values 0, -1. A null icons list leaves all three lists empty.
            for (int i = 0; response.icons != null && i < response.icons.Count; i++)
            {
                if (!_selectedItems.Contains(i))
                {
                    indexes.Add(i);
                    dimmedStates.Add(GetDimmedState(response.icons[i]));
                    dimmedValues.Add(response.icons[i]);
                }
            }
            message.SetValue(DIMMED_INDEXES, indexes);
            message.SetValue(DIMMED_STATES, dimmedStates);
            message.SetValue(DIMMED_VALUES, dimmedValues);
            return message;
        }

        private string GetDimmedState(long amount)
        {
            if (amount < 0)
                return "dim_ghost";
            if (amount > 0)
                return "dim_win";
            return "dim_lose";
        }

        /// <summary>
        /// Ghost start resets only the win particles, and no value or colour is attached.
        /// </summary>
        private IMessageCore GetBigWinMessage(BonusLevelResponse response)
        {
            var msg = new RoundMessage(MessageResult.New)
            {
                Result = MessageResult.GhostStarred,
                SelectionArgs = GetSelectionArgs(response.userSelection),
            };
            msg.DynamicActions.Add(RESET_PARTICLE_KEY, ResetParticle(WIN_FLYING_PARTICLES));
            return msg;
        }

        private IMessageCore GetWinMessage(BonusLevelResponse response, bool isAutoGame)
        {
            var msg = new RoundMessage(MessageResult.New)
            {
                Result = MessageResult.BonusWin,
                SelectionArgs = GetSelectionArgs(response.userSelection),
                SelectedValue = (long)(int)response.levelAmount,
                TotalWin = (long)(int)response.amount,
            };
            SetColor(response, msg);
            // Builds the item's scene name from its index, for example item_5, so the explosion
            // effect moves under the picked item when the action runs.
            msg.DynamicActions.Add("BottleExplosionMove", BottleExplosionMove("item_" + response.userSelection));
            // In auto mode the value is the string big_ghost; otherwise it is an empty string
            // sequence. Either way, the key is always set.
            msg.SetValue("Ghost", isAutoGame ? (object)"big_ghost" : Enumerable.Empty<string>());
            msg.DynamicActions.Add(RESET_PARTICLE_KEY, ResetParticle(WIN_FLYING_PARTICLES));
            return msg;
        }

        private void SetColor(BonusLevelResponse response, RoundMessage msg)
        {
            msg.SetValue("ColorIndex", GetColorIndex(response.userSelection));
        }

        private IMessageCore GetLoseMessage(BonusLevelResponse response, bool isAutoGame)
        {
            var msg = new RoundMessage(MessageResult.New)
            {
                Result = isAutoGame ? MessageResult.GhostStopped : MessageResult.BonusLose,
                SelectionArgs = GetSelectionArgs(response.userSelection),
                TotalWin = (long)(int)response.amount
            };
            SetColor(response, msg);
            // Unlike a win, a loss resets both the win and the lose particle sets.
            msg.DynamicActions.Add(RESET_PARTICLE_KEY, ResetParticle(WIN_FLYING_PARTICLES, LOSE_FLYING_PARTICLES));
            msg.SetValue(FAILS_COUNT, response.failsCount);
            return msg;
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            // Acts once after a restore: it clears the flag so later rounds run normally, then
            // starts the current round itself.
            if (_isRestored)
            {
                _isRestored = false;
                MiniGameEngine.CurrentRound.Start();
            }
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // Repeat clicks on an already picked item are dropped before they reach the base
            // handler.
            if (_selectedItems.Contains(e.Index))
                return;
            base.OnUserSelection(sender, e);
        }

        private int GetRandomIndex()
        {
            // Draws uniformly among unpicked indices and removes the draw. When GetJarsMessages
            // later removes the same index again, nothing changes.
            var arrayIndex = _rnd.Next(0, _unselectedItems.Count);
            var itemIndex = _unselectedItems[arrayIndex];
            _unselectedItems.Remove(itemIndex);
            return itemIndex;
        }

        private AbstractAction BottleExplosionMove(string selectedItem)
        {
            // The body runs when the action fires, not when it is built, and it does nothing until
            // a scene exists.
            return new FuncIntervalAction(() =>
            {
                if (MiniGameEngine == null || MiniGameEngine.CurrentRound == null || MiniGameEngine.CurrentRound.Scene == null)
                {
                    return;
                }
                // The explosion object is found once and cached in _bottleExplosion. Its position
                // and origin are zeroed only on that first lookup.
                if (_bottleExplosion == null)
                {
                    _bottleExplosion = MiniGameEngine.CurrentRound.Scene.BfSearch<SceneObject>("bottle_explosion");
                    _bottleExplosion.TransformModel.Position = Vector2D.Zero;
                    _bottleExplosion.TransformModel.Origin = Vector2D.Zero;
                }
                var selectedItemContener = MiniGameEngine.CurrentRound.Scene.BfSearch<SceneObject>(selectedItem).BfSearch<SceneObject>("bottle_explosion_holder");
                // Detaching before AddChild moves the single shared object from its previous
                // holder to the new item.
                _bottleExplosion.Parent.RemoveChild(_bottleExplosion);
                selectedItemContener.AddChild(_bottleExplosion);
            }, true);
        }

        private SceneObject _bottleExplosion;

        private AbstractAction ResetParticle(params string[] particleIds)
        {
            return new FuncIntervalAction(() =>
            {
                // Each listed id is searched in the current scene, and every particle object under
                // it is reset.
                foreach (var particleId in particleIds)
                {
                    if (MiniGameEngine.CurrentRound != null)
                        foreach (var flyingParticle in MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>(particleId)
                            .FindByType<ParticleSceneObject>())
                        {
                            flyingParticle.Reset();
                        }
                }
            }, true);
        }

        /// <summary>
        /// Returns the 1-based position of the group holding the item. For example, item 5 is in
        /// the second group, so it returns 2; an index in no group gets 1.
        /// </summary>
        private int GetColorIndex(int itemIndex)
        {
            var zeroIndexColor = 0;
            for(int i = 0;i<_itemColors.Count;i++)
            {
                if(_itemColors[i].Contains(itemIndex))
                {
                    zeroIndexColor += i;
                    break;
                }
            }

            return zeroIndexColor + 1;
        }

        private string GetFormula(BonusLevelResponse response)
        {
            // Builds "multiplier X bet = win". For example, totalWin 500 and totalbet 50 give 10 X
            // 50 = 500 before number formatting.
            return string.Format("{0} X {1} = {2}", StringFormater.StringSeparatedByCommaFromNumber((double)response.totalWin / response.totalbet),
                StringFormater.StringSeparatedByCommaFromNumber((double)response.totalbet),
                StringFormater.StringSeparatedByCommaFromNumber(response.totalWin));
        }
    }
}
