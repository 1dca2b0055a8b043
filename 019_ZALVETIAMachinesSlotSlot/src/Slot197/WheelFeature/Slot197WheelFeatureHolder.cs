/*
 * Binds one wheel cell's scene object to a feature item and keeps its visual state and value text
 * in step with the prize at the cell's index. Changing the feature picks a state id (default,
 * mystery, coins, free spins or a jackpot state from the helper), posts it and refreshes the
 * number. The holder listens for bet changes and mystery mini-game reveals only while it has a
 * feature. A mini-game run goes through SetReadyForMiniGame, which shows the transition state, and
 * then through the reveal message for this index, which swaps in the concrete feature.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.RandomFeature;
using ZALVETIA.Machines.Slot.Components.RandomFeature.Holder;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197WheelFeatureHolder : ISlot197WheelFeatureHolder, IListener<BetChanged>, IListener<Slot197Events.MysteryMiniGamePrizeShowed>
    {
        private const string TransitionStateId = "transition";

        private bool _isTransition;
        /// <summary>
        /// Set by SetReadyForMiniGame and cleared after this cell's reveal; while it is set,
        /// mystery prizes show their real type.
        /// </summary>
        private bool _isMinigame;
        /// <summary>
        /// Cell index used to look up this holder's prize; until SetIndex is called, index 0 is
        /// used, including by the constructor's ChangeFeature.
        /// </summary>
        private int _index;

        private readonly IPrizeStateHelper _helper;
        private readonly MachineEnvironment _environment;
        private readonly RandomFeatureConfig<IWheelFeatureItem> _config;

        private bool IsActive => Feature != null;

        public IWheelFeatureItem Feature { get; private set; }
        public GameComponent SceneObject { get; }

        public Slot197WheelFeatureHolder(MachineEnvironment environment, SceneObject sceneObject,
            IWheelFeatureItem feature, RandomFeatureConfig<IWheelFeatureItem> config, IPrizeStateHelper helper)
        {
            _config = config;
            _helper = helper;
            _environment = environment;
            SceneObject = sceneObject;
            ChangeFeature(feature);
        }

        public AbstractIntervalAction ChangeFeatureAndWait(IWheelFeatureItem feature)
        {
            // Unlike ChangeFeature, subscription happens before the state change, and the returned
            // action lets the caller wait for the state transition.
            ConditionalSubscribe(feature);
            string stateId = ChangeFeatureInternal(feature);
            SetValue();
            return SceneObject.PostStateMachineEventAndWait(stateId);
        }

        private void ConditionalSubscribe(IWheelFeatureItem feature)
        {
            if (feature != null)
            {
                _environment.EventAggregator.AddListener(this);
            }
            else
            {
                _environment.EventAggregator.RemoveListener(this);
            }
        }

        public void ChangeFeature(IWheelFeatureItem feature)
        {
            string stateId = ChangeFeatureInternal(feature);
            (SceneObject as SceneObject).PostStateMachineEvent(stateId);
            ConditionalSubscribe(feature);
            SetValue();
        }

        private void SetValue()
        {
            if (Feature == null)
            {
                return;
            }

            // Cash prizes scale with the bet: a prize value of 5 with a total feature value of 2
            // shows 10, written in shortened form to every bitmap text under the cell.
            double value = Feature.GetPrize(_index).Value;
            if (Feature.FeatureType == RandomFeatureType.CashPrize)
            {
                value *= _environment.BetManager.TotalFeatureValue;
            }

            SceneObject.FindByType<BitmapTextSceneObject>().ForEach(x => { ((AbstractTextRendererSceneObject) x).TextRenderer.Text = value.ToShortenedString(); });
        }

        public void SetIndex(int cellIndex)
        {
            _index = cellIndex;
        }

        private string ChangeFeatureInternal(IWheelFeatureItem feature)
        {
            Feature = feature;
            string id = GetFeatureState();
            _isTransition = false;
            return id;
        }

        public string GetFeatureState()
        {
            if (!IsActive)
            {
                return "default";
            }
            if (_isTransition)
            {
                return TransitionStateId;
            }

            WheelPrize prize = Feature.GetPrize(_index);

            // A mystery prize shows the mystery state unless a mini-game is running; unknown prize
            // types also fall back to the mystery state.
            if (prize.Mystery && !_isMinigame)
            {
                return _helper.MysteryStateId;
            }

            switch (prize.Type)
            {
                case PrizeType.Cash:
                    return _helper.CoinsStateId;
                case PrizeType.FreeSpins:
                    return _helper.FreeSpinsStateId;
                case PrizeType.Jackpot:
                    return _helper.GetJackpotState(prize.Value);
                default:
                    return _helper.MysteryStateId;
            }
        }

        public void Handle(BetChanged message)
        {
            // Only cash values depend on the bet, so other features keep their text; the handler
            // is registered only while a feature is set.
            if (Feature.FeatureType == RandomFeatureType.CashPrize)
            {
                SetValue();
            }
        }

        public void SetReadyForMiniGame()
        {
            _isMinigame = true;
            (SceneObject as SceneObject).PostStateMachineEvent(TransitionStateId);
        }

        public void Handle(Slot197Events.MysteryMiniGamePrizeShowed message)
        {
            // Only the mini-game cell whose index matches the revealed one reacts; the others keep
            // waiting with the flag set.
            if (_isMinigame && _index == message.Index && Feature.FeatureType == RandomFeatureType.MiniGame)
            {
                ClearFeatureMysteryStatus();
                // _isMinigame is still true here, so the state comes from the prize type rather
                // than the mystery state; the flag is cleared only afterwards.
                string state = GetFeatureState();
                (SceneObject as SceneObject).PostStateMachineEvent(state);
                _isMinigame = false;
            }
        }

        private void ClearFeatureMysteryStatus()
        {
            // Prize types other than cash, jackpot and free spins leave the mini-game feature in
            // place.
            switch (Feature.GetPrize(_index).Type)
            {
                case PrizeType.Cash:
                    ChangeFeature(_config.Features.First(f => f.FeatureType == RandomFeatureType.CashPrize));
                    break;
                case PrizeType.Jackpot:
                    ChangeFeature(_config.Features.First(f => f.FeatureType == RandomFeatureType.Jackpot));
                    break;
                case PrizeType.FreeSpins:
                    ChangeFeature(_config.Features.First(f => f.FeatureType == RandomFeatureType.Freegames));
                    break;
            }
        }
    }
}
