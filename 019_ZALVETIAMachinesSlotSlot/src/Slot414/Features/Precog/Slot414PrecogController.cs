/*
 * Decides whether a precog animation plays after a spin and returns it as an interval action.
 * GetShowAction first rolls a percentage against the configured probability. It then requires a
 * re-spin start, a free-spins start or a win above the configured multiple of the feature value,
 * and picks the free-spins or base-game animation of one scene node. Hide returns that node's
 * state machine to "default". The node is looked up lazily, so the scene must contain it by the
 * first show or hide.
 */
using System;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Precog
{
    public class Slot414PrecogController
    {
        private readonly ICondition _isFreeSpinsStart;
        private readonly ICondition _isReSpinsStart;
        
        private readonly Lazy<ControlNode> _precogNode;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly GameFeatureManager _featureManager;
        private readonly Slot414MainConfig _mainConfig;

        private readonly Random _random = new Random();

        public Slot414PrecogController(
            IResponseProvider<SpinResponse> responseProvider,
            GameFeatureManager featureManager,
            Slot414MainConfig mainConfig,
            ISlotSceneProvider sceneProvider,
            IConditionProvider conditionProvider)
        {
            // The lookup runs on the first Value access rather than here, so this object can be
            // built before the slot scene is ready.
            _precogNode = new Lazy<ControlNode>(() =>
                sceneProvider.SlotScene.FindById<ControlNode>(mainConfig.PrecogConfig.PrecogId));

            _isFreeSpinsStart = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStartFunc");
            _isReSpinsStart = conditionProvider.GetCondition<ICondition>("IsReSpinsStartFunc");
            
            _responseProvider = responseProvider;
            _featureManager = featureManager;
            _mainConfig = mainConfig;
        }

        public AbstractIntervalAction GetShowAction()
        {
            if (!IsStartPrecogAnimation())
            {
                return new EmptyIntervalAction();
            }

            // Free-spin styling applies only when free spins are counted and this is not the spin
            // that starts them; for example, TotalFreeSpins 8 with the start condition satisfied
            // still uses the base-game animation.
            bool isFreeSpin = _responseProvider.Current.TotalFreeSpins > 0 && !_isFreeSpinsStart.IsSatisfied(); 
            var playPrecog = isFreeSpin ? PlayPrecogFreeSpins() : PlayPrecogBaseGame();

            return new SeriesAction(playPrecog);
        }

        public void Hide()
        {
            _precogNode.Value.PostStateMachineEvent("default");
        }

        /// <summary>
        /// The probability roll comes first and draws a random number on every call; the trigger
        /// conditions are evaluated only when the roll passes.
        /// </summary>
        private bool IsStartPrecogAnimation() =>
            IsStartByProbability() && (_isReSpinsStart.IsSatisfied() || _isFreeSpinsStart.IsSatisfied() || IsStartByWinAmount());
        
        /// <summary>
        /// Next(0, 100) yields 0 to 99, so Probability 30 passes on 30 of the 100 values, 0 never
        /// passes and 100 or more always passes.
        /// </summary>
        private bool IsStartByProbability() =>
            _random.Next(0, 100) < _mainConfig.PrecogConfig.Probability;

        /// <summary>
        /// The comparison is strictly greater: with FeatureValue 100 and WinMultiplier 5, a win of
        /// 500 does not qualify but 501 does.
        /// </summary>
        private bool IsStartByWinAmount() => 
            _responseProvider.Current.WinAmount > _featureManager.FeatureValue * _mainConfig.PrecogConfig.WinMultiplier;

        private AbstractIntervalAction PlayPrecogBaseGame() => _precogNode.Value.GetAnimation(_mainConfig.PrecogConfig.PrecogBaseGameAnimId);

        private AbstractIntervalAction PlayPrecogFreeSpins() => _precogNode.Value.GetAnimation(_mainConfig.PrecogConfig.PrecogFreeSpinsAnimId);
    }
}
