/*
 * Turns belt prize models into the value states shown on carts. For each cart it finds the prize
 * whose Position equals the cart's PositionIndex in the current mode's belt config. If the prize
 * is coins, it writes the coin amount at once. It then returns the action that posts the chosen
 * state, so all carts can update in parallel.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot421.Events;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;
using Evtero.Actions.Interval;
using Slots.Common.Managers;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar
{
    public class Slot421PrizeBarDataStateController
    {
        /// <summary>
        /// {0} takes the prize multiplier: a multiplier of 3 gives "+3freespins".
        /// </summary>
        private const string FreeSpinsReTriggerState = "+{0}freespins";
        private const string SuperFreeSpinsReTriggerState = "+{0}superfreespins";
        private const string SuperFreeSpinsState = "superfreespins";

        private readonly Slot421PrizeBarConfig _prizeBarConfig;
        private readonly Slot421BeltConfigByGameModeProvider _beltConfigByGameModeProvider;
        private readonly ISlot421BetProvider _betProvider;
        private readonly ICondition _isSuperFreeSpinsAnticipation;
        private readonly ICondition _isSuperFreeSpinsNext;

        public Slot421PrizeBarDataStateController(
            Slot421PrizeBarConfig prizeBarConfig,
            Slot421BeltConfigByGameModeProvider beltConfigByGameModeProvider,
            ISlot421BetProvider betProvider,
            IConditionProvider conditionProvider)
        {
            _prizeBarConfig = prizeBarConfig;
            _beltConfigByGameModeProvider = beltConfigByGameModeProvider;
            _betProvider = betProvider;
            // Both conditions are looked up once here and evaluated each time a cart's state is
            // built.
            _isSuperFreeSpinsAnticipation = conditionProvider.GetCondition<ICondition>("SuperFreeSpinsMeterAnticipation");
            _isSuperFreeSpinsNext = conditionProvider.GetCondition<ICondition>("IsSuperFreeSpinsNext");
        }

        public AbstractIntervalAction SetCartsDataActions(List<Slot421CartUi> carts)
        {
            if (carts.IsNullOrEmpty())
            {
                return new EmptyIntervalAction();
            }

            var actions = new List<AbstractIntervalAction>();
            // The belt config is fetched again for every cart.
            carts.ForEach(c => actions.Add(UpdateCartDataStateAction(c, GetPrizeModel(c))));

            return new ParallelInterval(actions);
        }

        public Slot421PrizeModel GetPrizeModel(Slot421CartUi cart)
        {
            var prizeBarContent = _beltConfigByGameModeProvider.GetBeltConfigByMode();
            // The first matching position wins; with no match or no config, the result is null and
            // the cart gets an empty action.
            return prizeBarContent?.FirstOrDefault(p => p.Position == cart.PositionIndex);
        }

        public AbstractIntervalAction UpdateCartDataStateAction(Slot421CartUi cart, Slot421PrizeModel prizeModel)
        {
            if (prizeModel == null)
            {
                return new EmptyIntervalAction();
            }

            var prizeType = prizeModel.PrizeType;

            if (prizeType == Slot421PrizeTypeEnum.Coins)
            {
                // Written immediately, not as part of the returned action: a multiplier of 2.5 and
                // a bet value of 40 show 100.
                cart.SetCoinsValue(prizeModel.Multiplier * _betProvider.GetBetValue());
            }

            // Checked before the anticipation case, so a free spins trigger with a multiplier
            // above 1 always shows a retrigger state.
            if (IsFreeSpinReTriggerPrize(prizeModel))
            {
                return cart.UpdatePrizeTypeAction(GetFreeSpinReTriggerState(prizeModel));
            }

            if (prizeType == Slot421PrizeTypeEnum.Fs_Trigger && _isSuperFreeSpinsAnticipation.IsSatisfied())
            {
                return cart.UpdatePrizeTypeAction(SuperFreeSpinsState);
            }

            // A wheel trigger posts "jackpots", and a free spins trigger with a multiplier of 1 or
            // less and no anticipation posts "freespins".
            return cart.UpdatePrizeTypeAction(_prizeBarConfig.PrizeTypeToCartStateMapping[prizeType]);
        }

        private string GetFreeSpinReTriggerState(Slot421PrizeModel prizeModel)
        {
            // With IsSuperFreeSpinsNext satisfied, a multiplier of 3 gives "+3superfreespins";
            // otherwise it gives "+3freespins".
            return string.Format(
                _isSuperFreeSpinsNext.IsSatisfied()
                    ? SuperFreeSpinsReTriggerState
                    : FreeSpinsReTriggerState, prizeModel.Multiplier);
        }

        private bool IsFreeSpinReTriggerPrize(Slot421PrizeModel prizeModel)
        {
            // A multiplier of exactly 1 counts as a plain trigger, not a retrigger.
            return prizeModel.Multiplier > 1 && prizeModel.PrizeType == Slot421PrizeTypeEnum.Fs_Trigger;
        }
    }
}
