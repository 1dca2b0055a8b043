/*
 * Keeps the wheel feature's sector labels, jackpot top panel and upgrade counter in step with the
 * multi-wheel data in the current response and the active bet. On game init, each wheel prize
 * index is classified as a cash, multiplier or jackpot sector, except the jackpot at
 * _jackieJackpotId, and then every sector is filled. Entering the bonus resets the sectors to the
 * default prize list. A collected rock refreshes only the group matching the landed flying icon,
 * and a changed total bet refreshes every group with animation, plus the top panel.
 * _lastWheelPrizeList holds the prizes shown last, so jackpot sectors can animate from the old
 * tier to the new one.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot222
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot218;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.ReelEngineExtentions;
    using ZALVETIA.Machines.Slot.Slot.Slot213.Events;
    using Evtero.Components;
    using Evtero.Scene.V3;
    using ReelsEngine;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Utils;
    using Slots.Common.Utils.Machines;
    using ZALVETIA.Machines.Shared;
    using ZALVETIA.Machines.Slot.Events.BetEvents;
    using ReelsEngine.V2ToV3Migration;

    public class Slot222WheelFeatureAnimationController : ListenerSlotComponent,
        IListener<CollectRockAnimationEvent>,
        IListener<BetChanged>
    {
        private const string TextName = "txt";
        /// <summary>
        /// Prefix of the state-machine events posted to jackpot nodes; the jackpot enum value is
        /// appended to form names such as jackpot_2.
        /// </summary>
        private const string JackpotTextName = "jackpot_";

        private readonly ILandingIconsConfig _landingIconsConfig;
        /// <summary>
        /// Wheel prize index left out of the jackpot sector lists, so it gets no tier animation.
        /// </summary>
        private readonly int _jackieJackpotId;

        private SoundPlayerNode _updateSectorsSound;
        private AbstractNode _wheel;
        private AbstractTextRendererNode _enhancedIndicatorText;
        private List<AbstractNode> _wheelSectorList = new List<AbstractNode>();
        private List<AbstractNode> _jackpotWinSectorAnimList = new List<AbstractNode>();
        private List<AbstractNode> _topPanelJackpotList = new List<AbstractNode>();

        /// <summary>
        /// Maps each jackpot tier to its prize value. UpdateSectors finds tiers by value with
        /// First, so every value shown on a jackpot sector must appear here, or the lookup throws.
        /// </summary>
        private readonly IDictionary<JackpotTypes, int> _jackpotValueDictionary;
        private List<int> _multiplierIdList = new List<int>();
        private List<int> _coinIdList = new List<int>();
        private List<int> _jackpotIdList = new List<int>();

        private List<WheelPrize> _lastWheelPrizeList = new List<WheelPrize>();
        /// <summary>
        /// Starts at 0, so the first BetChanged with a nonzero total refreshes the wheel.
        /// </summary>
        private int _previousTotalBet;

        public Slot222WheelFeatureAnimationController(ILandingIconsConfig iLandingIconsConfig, IDictionary<JackpotTypes, int> jackpotValuesDictionary, int jackieJackpotId)
        {
            this._jackieJackpotId = jackieJackpotId;
            this._jackpotValueDictionary = jackpotValuesDictionary;
            this._landingIconsConfig = iLandingIconsConfig;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Both handlers are removed again in Deinitialize.
            this.GameStateMachine.InitGame.Entered += this.OnGameInit;
            this.GameStateMachine.Bonus.Entered += this.OnBonusEntered;

            var slotScene = this.MachineEnvironment.SlotScene;

            this._topPanelJackpotList.AddRange(slotScene.FindAllByPattern<AbstractNode>("jackpot_{0}"));
            this._wheel = slotScene.FindById<AbstractNode>("wheel");
            this._enhancedIndicatorText = slotScene.FindById<AbstractNode>("wheel_ui").FindById<AbstractTextRendererNode>("value");
            this._updateSectorsSound = slotScene.FindById<AbstractNode>("sector_update_sound").GetSound();
        }

        private void OnGameInit()
        {
            // The first wheel entry is stored as the baseline before the bet-specific list is
            // read. Both calls write the upgrade counter, and the second call's value is the one
            // that stays.
            this._lastWheelPrizeList = this.GetRightWheelPrizeList(true);

            var wheelPrizeList = this.GetRightWheelPrizeList();

            // Sector nodes are named by prize position, so prize i must have a node named
            // sector_i.
            for (int i = 0; i < wheelPrizeList.Count; i++)
            {
                this._wheelSectorList.Add(this._wheel.FindById<AbstractNode>($"sector_{i}"));

                switch (wheelPrizeList[i].Type)
                {
                    case PrizeType.Cash:
                        this._coinIdList.Add(i);
                        break;

                    case PrizeType.Jackpot:
                        // This continue moves on to the next prize rather than just leaving the
                        // switch. The sector node is already in _wheelSectorList, so the indexes
                        // stay aligned.
                        if (i == _jackieJackpotId)
                        {
                            continue;
                        }
                        this._jackpotIdList.Add(i);
                        this._jackpotWinSectorAnimList.Add(this._wheel.FindById<AbstractNode>($"sector_{i}_anim"));
                        break;

                    case PrizeType.Multiplier:
                        this._multiplierIdList.Add(i);
                        break;

                    case PrizeType.Undefined:
                    default:
                        continue;
                }
            }

            // With animateUpdate false, all three groups are written without posting any animation
            // events.
            this.UpdateSectors(wheelPrizeList, true, false);
            this.UpdateTopPanel();
        }

        private void OnBonusEntered()
        {
            this.UpdateSectors(this.GetRightWheelPrizeList(true), true, false);
            this.UpdateEnhancedPanel(0);
        }

        public void Handle(CollectRockAnimationEvent message)
        {
            this._updateSectorsSound.PlaySound();
            UpdateSectors(this.GetRightWheelPrizeList(), false, true);
        }

        public void Handle(BetChanged message)
        {
            // Only a changed total bet refreshes the wheel, and the cache below is set only after
            // the refresh.
            if (message.TotalBet == _previousTotalBet)
            {
                return;
            }

            this._updateSectorsSound.PlaySound();
            UpdateSectors(this.GetRightWheelPrizeList(), true, true);
            UpdateTopPanel();
            _previousTotalBet = (int)message.TotalBet;
        }

        /// <summary>
        /// Reads only the first multi-wheel feature. If an entry matches the current bet id and the
        /// default is not requested, that entry's prizes and upgrade count are used; otherwise the
        /// first entry's prizes are used with count 0. Example: with entries for bet ids 5 and 7
        /// and bet 7 active, entry 7 is used; with isDefaultNeeded true, entry 5 is used and the
        /// counter shows 0.
        /// </summary>
        private List<WheelPrize> GetRightWheelPrizeList(bool isDefaultNeeded = false)
        {
            var wheelList = CurrentResponse.GetMultiWheelFeature().First();

            var betIdList = wheelList.Select(i => i.BetId).ToList();
            var betId = MachineEnvironment.BetManager.BetId;

            var currentEnhance = 0;

            if (betIdList.Contains(betId) && !isDefaultNeeded)
            {
                var current = wheelList.Where(i => i.BetId == betId);

                currentEnhance = current.First().WheelUpgradesCount;
                UpdateEnhancedPanel(currentEnhance);

                // If several entries share the bet id, the first one wins.
                return current.Select(i => i.WheelFeatureMessages).First().ToList();
            }

            UpdateEnhancedPanel(currentEnhance);

            return wheelList.Select(i => i.WheelFeatureMessages).First().ToList();
        }

        private List<int> GetFlyingIconIds()
        {
            return this._landingIconsConfig.LandingIcons[LandingIconType.Multiplier]
                .Concat(this._landingIconsConfig.LandingIcons[LandingIconType.Scatter])
                .Concat(this._landingIconsConfig.LandingIcons[LandingIconType.Jackpot]).ToList();
        }

        private void UpdateSectors(List<WheelPrize> wheelPrizeList, bool updateAllSectors, bool animateUpdate)
        {
            // For a partial update, the drawable of the first flying icon found chooses which
            // group refreshes, and First throws if none landed.
            var drawableIndex = updateAllSectors ? 0 : this.CurrentResponse.FindIcons(this.GetFlyingIconIds()).First().DrawableIndex;

            // Coin text is the prize value times TotalFeatureValue; for example, value 5 at
            // feature value 200 passes 1000 to ToShortenedString.
            if (updateAllSectors || (drawableIndex == this._landingIconsConfig.LandingIcons[LandingIconType.Scatter].First()))
            {
                this._coinIdList.ForEach(i =>
                {
                    this._wheelSectorList[i].FindById<AbstractTextRendererNode>(TextName).TextRenderer.Text = (wheelPrizeList[i].Value * this.MachineEnvironment.BetManager.TotalFeatureValue).ToShortenedString(3, 1, "#.#", TypeExtensions.RoundingMode.DownNonLetter) ?? "";
                });

                if (animateUpdate)
                {
                    this._wheel.FindById<AbstractNode>("updateCoinsEvents").PostStateMachineEventAsync("anim");
                }
            }

            // Multipliers are rewritten when not animating, when a full update finds a changed
            // value at the first multiplier sector (the only one compared), or when the landed
            // icon is the first multiplier id. && binds tighter than ||, and the comparison needs
            // at least one multiplier sector.
            if (!animateUpdate || (updateAllSectors && wheelPrizeList[this._multiplierIdList[0]].Value != _lastWheelPrizeList[this._multiplierIdList[0]].Value || (drawableIndex == this._landingIconsConfig.LandingIcons[LandingIconType.Multiplier].First())))
            {
                this._multiplierIdList.ForEach(i =>
                {
                    this._wheelSectorList[i].FindById<AbstractTextRendererNode>(TextName).TextRenderer.Text = $"x{wheelPrizeList[i].Value}";
                });

                if (animateUpdate)
                {
                    this._wheel.FindById<AbstractNode>("updateMultipliersEvents").PostStateMachineEventAsync("anim");
                }
            }

            if (updateAllSectors || (drawableIndex == this._landingIconsConfig.LandingIcons[LandingIconType.Jackpot].First()))
            {
                foreach (int sectorId in this._jackpotIdList)
                {
                    // During animated updates, jackpot sectors whose value did not change are
                    // skipped.
                    if (animateUpdate && wheelPrizeList[sectorId].Value == _lastWheelPrizeList[sectorId].Value)
                    {
                        continue;
                    }
                    // lastJackpotId is the tier matching the new value and jackpotId the tier
                    // matching the previously shown value.
                    int lastJackpotId = (int)this._jackpotValueDictionary.First(i => i.Value == wheelPrizeList[sectorId].Value).Key;
                    int jackpotId = (int)this._jackpotValueDictionary.First(i => i.Value == this._lastWheelPrizeList[sectorId].Value).Key;

                    var anim = this._wheelSectorList[sectorId];

                    if (animateUpdate)
                    {
                        // The current nodes get the previous tier and the next nodes the new tier,
                        // which produces the transition. The default nodes below take the new tier
                        // in every case.
                        anim.FindById<AbstractNode>("current_jackpot_text").PostStateMachineEventAsync($"{JackpotTextName}{jackpotId}");
                        anim.FindById<AbstractNode>("current_jackpot_bg").PostStateMachineEventAsync($"{JackpotTextName}{jackpotId}");
                        anim.FindById<AbstractNode>("next_jackpot_text").PostStateMachineEventAsync($"{JackpotTextName}{lastJackpotId}");
                        anim.FindById<AbstractNode>("next_jackpot_bg").PostStateMachineEventAsync($"{JackpotTextName}{lastJackpotId}");

                        // _jackpotWinSectorAnimList was filled in the same order as
                        // _jackpotIdList, so IndexOf finds the matching win node.
                        this._jackpotWinSectorAnimList[this._jackpotIdList.IndexOf(sectorId)].PostStateMachineEventAsync("win");
                        anim.PostStateMachineEventAsync("anim");
                    }

                    anim.FindById<AbstractNode>("default_current_jackpot_text").PostStateMachineEventAsync($"{JackpotTextName}{lastJackpotId}");
                    anim.FindById<AbstractNode>("default_current_jackpot_bg").PostStateMachineEventAsync($"{JackpotTextName}{lastJackpotId}");
                }
            }

            // Becomes the baseline for the next comparison; the list is kept by reference.
            _lastWheelPrizeList = wheelPrizeList;
            // Every sector update, including the collect-rock ones, ends with Footer.ToIdleSpin.
            this.MachineEnvironment.Footer.ToIdleSpin();
        }

        private void UpdateTopPanel()
        {
            // Takes the distinct jackpot values of the first wheel entry, in order of first
            // appearance, and fills the top-panel nodes by position. There must be at least as
            // many jackpot_ nodes as values. Example: values 50, 100, 50 at feature value 2 show
            // 100 and 200.
            List<double> valueList = this.CurrentResponse.GetMultiWheelFeature().First().First().WheelFeatureMessages.Where(i => i.Type == PrizeType.Jackpot).Select(i => i.Value).Distinct().ToList();

            for (int i = 0; i < valueList.Count; i++)
            {
                var value = valueList[i] * MachineEnvironment.BetManager.TotalFeatureValue;
                _topPanelJackpotList[i].FindById<AbstractTextRendererNode>("value").TextRenderer.Text = value.ToString();
            }
        }

        private void UpdateEnhancedPanel(int enhance)
        {
            this._enhancedIndicatorText.TextRenderer.Text = enhance.ToString();
        }

        public override void Deinitialize()
        {
            base.Deinitialize();

            this.GameStateMachine.InitGame.Entered -= this.OnGameInit;
            this.GameStateMachine.Bonus.Entered -= this.OnBonusEntered;
        }
    }
}
