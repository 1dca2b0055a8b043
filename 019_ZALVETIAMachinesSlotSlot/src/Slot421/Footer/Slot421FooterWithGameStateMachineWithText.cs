/*
 * Footer for this slot that filters which events reach the shared footer logic. Bet changes and
 * level-ups pass only while the game state machine is in its "Idle" state. Reel deceleration is
 * dropped when a free spins, respins or wheel bonus start condition holds. Popup-closed messages
 * are ignored entirely. The concrete TFooter is built by reflection and also receives this slot's
 * condition provider and stage holder.
 */
using System;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.Events;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common;
using Slots.Common.Events;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer;
using Slots.Common.StagesBase;
using BetEvents = ZALVETIA.Machines.Slot.Events.BetEvents;
using ReelsEvents = ZALVETIA.Machines.Slot.Events.ReelsEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Footer
{
    public class Slot421FooterWithGameStateMachineWithText<TFooter> : DefaultFooterWithGameStateMachineWithText<TFooter> where TFooter : SpinStopFooter
    {
        private readonly IConditionProvider _conditionProvider;
        private readonly IGameStateMachine _stateMachine;
        private readonly IStageHolder _stageHolder;
        private ICondition _isFreeSpinsStart;
        private ICondition _isReSpinsStart;
        private ICondition _isBonusStart;
        
        public Slot421FooterWithGameStateMachineWithText(IEventAggregator eventAggregator,
            IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController,
            IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession,
            IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper,
            IGraphicsSlotParams slotParams,
            IConditionProvider conditionProvider,
            IGameStateMachine stateMachine,
            IStageHolder stageHolder,
            string winBoxText = "Good  Luck  !",
            string noWinBoxText = "")
            : base(eventAggregator, footerFreeSpinsTotalWinController, controlFactory, 
                faceliftFeatureChecker, gameSession, featuresChecker, skinableUnitKeeper, slotParams, 
                winBoxText, noWinBoxText)
        {
            _conditionProvider = conditionProvider;
            _stateMachine = stateMachine;
            _stageHolder = stageHolder;
            // Fetched once by literal key. "IsWheelBonusGame" is the same string as the matching
            // constant, while the other two keys are not among those constants.
            _isFreeSpinsStart = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
            _isReSpinsStart = conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
            _isBonusStart = conditionProvider.GetCondition<ICondition>("IsWheelBonusGame");
        }

        /// <summary>
        /// Empty override, so the base handling of a closed popup never runs.
        /// </summary>
        public override void Handle(SlotEvents.PopupIsClosed message)
        {
        }

        /// <summary>
        /// A bet change arriving outside Idle is dropped, not deferred, and is never forwarded
        /// later.
        /// </summary>
        public override void Handle(BetEvents.BetChanged message)
        {
            if (!IsIdleState())
            {
                return;
            }
            
            base.Handle(message);
        }

        public override void Handle(LevelUpEvent message)
        {
            if (!IsIdleState())
            {
                return;
            }
            
            base.Handle(message);
        }

        /// <summary>
        /// For example, if IsFreeSpinsStart holds on this spin, the base deceleration handling is
        /// skipped.
        /// </summary>
        public override void Handle(ReelsEvents.Decelerate message)
        {
            if (IsAnyFeatureTriggered())
            {
                return;
            }
            
            base.Handle(message);
        }

        private bool IsAnyFeatureTriggered()
        {
            return _isFreeSpinsStart.IsSatisfied() || _isReSpinsStart.IsSatisfied() || _isBonusStart.IsSatisfied();
        }
        
        private bool IsIdleState()
        {
            // A missing state machine or active state makes this comparison false, so the guarded
            // events are dropped.
            return _stateMachine?.GetActiveState()?.Id == "Idle";
        }
        
        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            // Sets the footer type on the shared environment before the footer is built.
            MachineEnvironment.SlotParams.FooterType = FooterType.MiniFooter;
            // TFooter needs a public constructor taking these eight arguments in this order: bool,
            // totals controller, event aggregator, facelift checker, two strings, condition
            // provider, stage holder. Otherwise Activator.CreateInstance throws
            // MissingMethodException at runtime.
            return (SpinStopFooter) PostConstructionFactory.Create<TFooter, ISlotFooter>((Func<TFooter>) (() => (TFooter)Activator.CreateInstance(typeof (TFooter), (object)this.IsAutoSpinsEnabled, (object)this._footerFreeSpinsTotalWinController, (object) this._eventAggregator, (object) this._faceliftFeatureChecker, (object) this._winBoxText, (object) this._noWinBoxText, (object) this._conditionProvider, (object) this._stageHolder)), footerScene);
        }
    }
}
