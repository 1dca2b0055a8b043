/*
 * Overrides how a Slot421 spin starts and when the bet may change, both gated by the
 * IsChangeBetEnabled condition. When the condition holds, the spin first checks the balance and
 * returns without spinning if the check fails. Otherwise it deducts the total feature value from
 * the session coins. It then cancels scatter icon animation through the token provider. Last, it
 * spins the reels game or, when that is null, the game state machine.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot421.Icons;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Components
{
    internal class Slot421SpinGameLogicComponentListener : AutoSpinAnimationComponent
    {
        private readonly ICondition _changeBetEnabledCondition;
        private readonly Slot421ScatterIconAnimationTokenProvider _scatterIconAnimationTokenProvider;

        protected override bool IsAllowedToChangeBet => _changeBetEnabledCondition.IsSatisfied();

        public Slot421SpinGameLogicComponentListener(
            IConditionProvider conditionProvider,
            FooterComponent footerComponent,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession,
            IStageHolder stageHolder,
            Slot421ScatterIconAnimationTokenProvider scatterIconAnimationTokenProvider) : base(footerComponent, faceliftFeatureChecker, gameSession, stageHolder)
        {
            _scatterIconAnimationTokenProvider = scatterIconAnimationTokenProvider;
            _changeBetEnabledCondition = conditionProvider.GetCondition<ICondition>("IsChangeBetEnabled");
        }

        protected override async Task DoSpinAsync(CancellationToken token)
        {
            if (_changeBetEnabledCondition.IsSatisfied())
            {
                // With a TotalFeatureValue of 100, AddToCoinsFromSlot receives -100, so the coins
                // are taken before the spin starts.
                if (await IsBalanceEnoughAsync(token, false))
                    GameSession.AddToCoinsFromSlot(-GameFeatureManager.TotalFeatureValue);
                else
                    return;
            }

            // Runs before either spin path, and is skipped when the balance check returns early.
            _scatterIconAnimationTokenProvider.Cancel();
            
            if (_reelsGame!=null)
                _reelsGame.DoSpin();
            else
                _gameStateMachine.DoSpin();
        }
    }
}
