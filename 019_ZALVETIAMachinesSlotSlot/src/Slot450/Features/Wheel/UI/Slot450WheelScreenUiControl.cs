/*
 * Drives the scene nodes of the regular and super wheels: their show, hide, idle and spin
 * animations through state machine events, the spin button's state, and the prize nodes along each
 * wheel's strip. Every node is looked up lazily on first use, so the control can be built before
 * the scene holds them. Prize nodes are the wheel's item_{0} children, kept in an indexed list.
 * SetWheelFakeReelPrizes fills them with random prizes from the wheel's wedges, SetWheelWonPrize
 * sets the configured won index to the played wheel's won wedge, and ResetWheelPrizes copies the
 * last shown nodes back to the front. Coin prizes show their value times the current bet.
 */
using System;
using ReelsEngine.V2ToV3Migration;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Helpers;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.UI
{
    public class Slot450WheelScreenUiControl
    {
        private readonly Slot450MainConfig _config;
        private readonly ISlot450BetProvider _betProvider;

        /// <summary>
        /// Resolved on first access from the matching wheel node, which forces that wheel's own
        /// lazy lookup too.
        /// </summary>
        private readonly Lazy<List<ControlNode>> _prizeNodesRegularWheel;
        private readonly Lazy<List<ControlNode>> _prizeNodesSuperWheel;
        private readonly Lazy<ControlNode> _regularWheel;
        private readonly Lazy<ButtonNode> _spinButton;
        private readonly Lazy<ControlNode> _superWheel;
        /// <summary>
        /// Used only to choose fake-reel prizes; the won prize always comes from the played wheel's
        /// WonWedgeId.
        /// </summary>
        private readonly Random _random = new Random();

        /// <summary>
        /// Subscribing resolves the spin button from the scene, so the button must already be
        /// present when a handler is added.
        /// </summary>
        public event Action SpinButtonClicked
        {
            add => _spinButton.Value.Clicked += value;
            remove => _spinButton.Value.Clicked -= value;
        }

        public Slot450WheelScreenUiControl(ISlotSceneProvider sceneProvider,
            Slot450MainConfig config,
            ISlot450BetProvider betProvider)
        {
            _config = config;
            _betProvider = betProvider;
            _regularWheel = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>(config.WheelConfig.RegularWheelContentId));
            _superWheel = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>(config.WheelConfig.SuperWheelContentId));
            _spinButton = new Lazy<ButtonNode>(() => sceneProvider.SlotScene.FindById<ButtonNode>(config.WheelConfig.SpinButtonId));

            _prizeNodesRegularWheel = new Lazy<List<ControlNode>>(() => _regularWheel.Value.FindAllByPattern<ControlNode>("item_{0}"));
            _prizeNodesSuperWheel = new Lazy<List<ControlNode>>(() => _superWheel.Value.FindAllByPattern<ControlNode>("item_{0}"));
        }

        /// <summary>
        /// Posts the configured active or disabled state and sets Active to match, so the button's
        /// look and the node's active flag stay in step.
        /// </summary>
        public void ActivateSpinButton(bool isActivate)
        {
            _spinButton.Value.PostStateMachineEvent(isActivate ? _config.WheelConfig.SpinButtonActiveStateId : _config.WheelConfig.SpinButtonDisabledStateId);
            _spinButton.Value.Active = isActivate;
        }

        /// <summary>
        /// Posts the show event and returns a task for the transition, wrapped with the token
        /// through WithCancellation. HideAsync and SpinWheelAsync do the same with default and
        /// spin, while ShowWheel and Idle post their events without waiting.
        /// </summary>
        public Task ShowAsync(bool isSuperWheel, CancellationToken token)
        {
            return GetWheelNodeByType(isSuperWheel).PostStateMachineEventAsync("show", token).WithCancellation(token);
            }

        public void ShowWheel(bool isSuperWheel = false)
        {
            GetWheelNodeByType(isSuperWheel).PostStateMachineEvent("show");
        }

        public Task HideAsync(bool isSuperWheel, CancellationToken token)
        {
            return GetWheelNodeByType(isSuperWheel).PostStateMachineEventAsync("default", token).WithCancellation(token);
        }

        public void Idle(bool isSuperWheel)
        {
            GetWheelNodeByType(isSuperWheel).PostStateMachineEvent("idle");
        }

        public Task SpinWheelAsync(bool isSuperWheel, CancellationToken token)
        {
            return GetWheelNodeByType(isSuperWheel).PostStateMachineEventAsync("spin", token).WithCancellation(token);
        }

        /// <summary>
        /// Returns without changes when the won wedge id matches no wedge, or when the wheel or its
        /// wedges are null.
        /// </summary>
        public void ResetWheelPrizes(bool isSuperWheel, Slot450PlayedWheelModel wheelData)
        {
            var wonWheelItem = wheelData.Wheel?.Wedges?.FirstOrDefault(w => w.WedgeId == wheelData.WonWedgeId);
            var prizeNodes = GetPrizeNodesByType(isSuperWheel);
            var fakeReelsCount = isSuperWheel
                ? _config.WheelConfig.SuperWheelPrizeFakeReelsCount
                : _config.WheelConfig.RegularWheelPrizeFakeReelsCount;

            if (wonWheelItem == null)
            {
                return;
            }

            // Each of the first PrizesShownCount nodes takes the active state of the node at the
            // same place among the last PrizesShownCount; with 20 fake reels and 3 shown, nodes
            // 17, 18 and 19 are copied to 0, 1 and 2.
            for (var i = 0; i < _config.WheelConfig.PrizesShownCount; i++)
            {
                prizeNodes[i].PostStateMachineEvent(prizeNodes[fakeReelsCount - _config.WheelConfig.PrizesShownCount + i].GetActiveStateId());

                // Only the node at PrizeResetId gets coin text, set from the won wedge's value
                // times the bet, and only when the won prize is a coin; the other copied nodes
                // keep their existing text.
                if (wonWheelItem.Prize.PrizeType == Slot450WheelPrizeType.COIN && i == _config.WheelConfig.PrizeResetId)
                {
                    prizeNodes[i].FindById<BitmapTextNode>(_config.WheelConfig.PrizeCoinTextId).TextRenderer.Text = (wonWheelItem.Prize.Value * _betProvider.GetBetValue()).ToShortenedString();
                }
            }
        }

        /// <summary>
        /// On the first spin every fake node from 0 is filled; later spins start at
        /// PrizesShownCount and leave alone the front nodes that ResetWheelPrizes set.
        /// </summary>
        public void SetWheelFakeReelPrizes(bool isSuperWheel, Slot450WheelModel wheelData, bool isFirstSpin)
        {
            var prizeNodes = GetPrizeNodesByType(isSuperWheel);
            var wheelWedges = wheelData.Wedges.Select(x => x.Prize).ToList();
            var firstPrizeId = isFirstSpin ? 0 : _config.WheelConfig.PrizesShownCount;
            var fakeReelsCount = isSuperWheel
                ? _config.WheelConfig.SuperWheelPrizeFakeReelsCount
                : _config.WheelConfig.RegularWheelPrizeFakeReelsCount;

            for (var i = firstPrizeId; i < fakeReelsCount; i++)
            {
                // Random.Next's upper bound is exclusive, so every wedge can be picked and each
                // has an equal chance.
                var randomPrize = wheelWedges[_random.Next(0, wheelWedges.Count)];
                // A config entry matches in three cases. Its type and FreeSpinsCount can equal the
                // prize's type and value. Both can be jackpots with a JackpotId equal to the
                // value. Or, for a coin prize, the entry can be SPIN_AGAIN_WITH_COIN_PRIZE. The
                // first match wins, and when none matches, a random config entry's state is used.
                var prizeStateName = _config.WheelConfig.Prizes
                                         .FirstOrDefault(x =>
                                                             (x.PrizeType == randomPrize.PrizeType &&
                                                              x.FreeSpinsCount == (int)randomPrize.Value) ||
                                                             (randomPrize.PrizeType == Slot450WheelPrizeType.JACKPOT &&
                                                              x.PrizeType == randomPrize.PrizeType &&
                                                              x.JackpotId == (int)randomPrize.Value) ||
                                                             (randomPrize.PrizeType == Slot450WheelPrizeType.COIN &&
                                                              x.PrizeType ==
                                                              Slot450WheelPrizeType.SPIN_AGAIN_WITH_COIN_PRIZE))
                                         ?.PrizeStateName
                                     ?? _config.WheelConfig.Prizes[_random.Next(0, _config.WheelConfig.Prizes.Count())].PrizeStateName;

                prizeNodes[i].PostStateMachineEvent(prizeStateName);

                if (randomPrize.PrizeType == Slot450WheelPrizeType.COIN)
                {
                    prizeNodes[i].FindById<BitmapTextNode>(_config.WheelConfig.PrizeCoinTextId).TextRenderer.Text = (randomPrize.Value * _betProvider.GetBetValue()).ToShortenedString();
                }
            }
        }

        /// <summary>
        /// Only the node at the configured won index for the wheel type changes; unlike the fake
        /// reels, no random state is used when no config entry matches.
        /// </summary>
        public void SetWheelWonPrize(bool isSuperWheel, Slot450PlayedWheelModel wheelData)
        {
            var wonPrize = wheelData.Wheel?.Wedges?.FirstOrDefault(w => w.WedgeId == wheelData.WonWedgeId);
            var prizeNodes = GetPrizeNodesByType(isSuperWheel);
            var wonPrizeId = isSuperWheel
                ? _config.WheelConfig.SuperWheelWonPrizeId
                : _config.WheelConfig.RegularWheelWonPrizeId;
            var wonPrizeNode = prizeNodes[wonPrizeId];

            if (wonPrize == null)
            {
                return;
            }

            var wonPrizeType = wonPrize.Prize.PrizeType;
            // Here the jackpot clause also checks the config entry's prize type, so only a jackpot
            // entry whose JackpotId equals the value can match.
            var statePrizeName = _config.WheelConfig.Prizes
                                     .FirstOrDefault(x =>
                                                         (x.PrizeType == wonPrizeType &&
                                                          x.FreeSpinsCount == (int)wonPrize.Prize.Value) ||
                                                         (wonPrizeType == Slot450WheelPrizeType.JACKPOT &&
                                                          x.PrizeType == wonPrizeType &&
                                                          x.JackpotId == (int)wonPrize.Prize.Value) ||
                                                         (wonPrizeType == Slot450WheelPrizeType.COIN &&
                                                          x.PrizeType ==
                                                          Slot450WheelPrizeType.SPIN_AGAIN_WITH_COIN_PRIZE))
                                     ?.PrizeStateName;

            wonPrizeNode.PostStateMachineEvent(statePrizeName);

            // The coin text shows the wedge value times the current bet, shortened, as on the fake
            // reels.
            if (wonPrizeType == Slot450WheelPrizeType.COIN)
            {
                wonPrizeNode.FindById<BitmapTextNode>(_config.WheelConfig.PrizeCoinTextId).TextRenderer.Text =
                    (wonPrize.Prize.Value * _betProvider.GetBetValue()).ToShortenedString();
            }
        }

        private ControlNode GetWheelNodeByType(bool isSuperWheel)
        {
            return isSuperWheel ? _superWheel.Value : _regularWheel.Value;
        }

        private List<ControlNode> GetPrizeNodesByType(bool isSuperWheel)
        {
            return isSuperWheel ? _prizeNodesSuperWheel.Value : _prizeNodesRegularWheel.Value;
        }
    }
}
