/*
 * Builds the precog's animation for a spin, or an empty action where neither trigger holds. The
 * two triggers are the "IsPrecogActive" condition and a win above TotalFeatureValue times the
 * config's WinMultiplier. The node is found lazily, and the action posts the configured state and
 * then waits out that state's duration.
 */
using System;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Precog
{
    /// <summary>
    /// Plays the precog's animation state (its config's AnimationState) and waits for it, where the machine's
    /// "IsPrecogActive" condition holds or the spin wins more than the bet times the config's WinMultiplier.
    /// </summary>
    public class PrecogAnimationProvider : IPrecogAnimationProvider
    {
        private const string IsPrecogActive = "IsPrecogActive";

        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IConditionProvider _conditionProvider;
        private readonly GameFeatureManager _featureManager;
        private readonly IPrecogConfig _precogConfig;

        public PrecogAnimationProvider(ISlotSceneProvider slotScene, IResponseProvider<SpinResponse> responseProvider,
            IConditionProvider conditionProvider, GameFeatureManager featureManager, IPrecogConfig precogConfig)
        {
            _responseProvider = responseProvider;
            _conditionProvider = conditionProvider;
            _featureManager = featureManager;
            _precogConfig = precogConfig;
            // Lazy defers the scene lookup to the first Value read, so the slot scene need only be
            // loaded when a precog first plays. The found node is then reused.
            PrecogNode = new Lazy<GameComponent>(() => slotScene.SlotScene.FindById<GameComponent>(precogConfig.PrecogId));
        }

        public Lazy<GameComponent> PrecogNode { get; }

        public AbstractIntervalAction GetAction()
        {
            // The condition is checked first; because of the &&, the win-amount test runs only
            // when the condition does not hold.
            if (!_conditionProvider.GetCondition<ICondition>(IsPrecogActive).IsSatisfied() && !IsStartByWinAmount())
            {
                // A zero-length delay rather than null, so callers can always put the result in a
                // sequence.
                return new DelayAction(0);
            }

            var node = PrecogNode.Value;
            // The state event is posted when the sequence starts; the following delay keeps the
            // action running until the state's animation has had its full duration.
            return new SequenceInterval(new FuncIntervalAction(() => node.PostStateMachineEvent(_precogConfig.AnimationState)),
                new DelayAction(node.FindStateDuration(_precogConfig.AnimationState)));
        }

        /// <summary>
        /// Strictly greater. With TotalFeatureValue 100 and WinMultiplier 10, a win of 1000 does
        /// not trigger and 1001 does; a multiplier of 0 lets any positive win trigger.
        /// </summary>
        protected virtual bool IsStartByWinAmount() => _responseProvider.Current.WinAmount > _featureManager.TotalFeatureValue * _precogConfig.WinMultiplier;
    }
}
