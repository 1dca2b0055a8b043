/*
 * Runs a two-wheel bonus round in which the outer wheel shows a free-spins mode and the inner
 * wheel shows a free-spins count. The constructor keeps only the prizes whose id is at or above
 * the configured first wheel prize id. InitializeStartMessage fills the inner sectors with the
 * sorted, distinct free-spin counts, padded to the sector count, and records which sector holds
 * which count. ConvertResponseToMessage needs that record, so InitializeStartMessage (directly or
 * through CreateRestoreMessages) must run first. ConvertResponseToMessage then rounds the
 * response's level amount to a prize id, stops both wheels on that prize's sectors, marks which
 * features win, and may finish the round and start free spins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot231;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot231.Config;
using ZALVETIA.Machines.Shared.Slot.Wheel;
using ZALVETIA.Machines.Minigame.MiniGame153;
using ZALVETIA.Machines.Minigame.MiniGame196;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;
using Evtero.Components;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame231
{
    public class MiniGame231Wheel : MiniGameBase<Slot231BonusResponse>, ISeparatedMiniGame231<Slot231BonusResponse>
    {
        private const int DefaultProgressValue = 0;
        private readonly Slot231Config _config;
        /// <summary>
        /// One helper builds the start and stop animation actions for both the outer and the inner
        /// wheel.
        /// </summary>
        private readonly WheelHelper<BonusLevelResponse> _wheelHelper;
        /// <summary>
        /// Maps each outer sector index to a freeSpinModeId; each mode value sits on two sectors
        /// four positions apart, so a reverse lookup has two candidates.
        /// </summary>
        private readonly Dictionary<int, int> _outerIndexToFsMap;
        /// <summary>
        /// Inner sector index to free-spin count; stays empty until InitializeStartMessage fills
        /// it.
        /// </summary>
        private readonly Dictionary<int, int> _innerIndexToCountMap;
        private List<Slot231WheelItem> _wheelPrizes;
        /// <summary>
        /// Wheels[0] is the outer wheel and Wheels[1] the inner one, so the config must hold at
        /// least two wheels.
        /// </summary>
        private int OuterSectorsCount => _config.Wheels[0].SectorsCount;
        private int InnerSectorsCount => _config.Wheels[1].SectorsCount;
        private int FirstWheelPrizeId => _config.FirstWheelPrizeId;

        public override bool IsIdleAnimationSupported => false;

        public event StartFreeSpins OnStartFreeSpins;
        public event StartNextRound OnStartNextRound;

        public MiniGame231Wheel(double bet, Slot231Config config, IMiniGame miniGameEngine, List<IMessageCore> restoreMessages,
            MinigameResourceManager resourceManager, IReadOnlyList<Slot231BonusPrizeMessage> prizes)
            : base(bet, null, miniGameEngine, restoreMessages, resourceManager, null, null, null)
        {
            _config = config;
            _wheelHelper = new WheelHelper<BonusLevelResponse>();
            _wheelHelper.WheelStopped += (wheelInfo, response) => {};
            _innerIndexToCountMap = new Dictionary<int, int>();
            _outerIndexToFsMap = new Dictionary<int, int>
            {
                { 0, 4 },
                { 1, 6 },
                { 2, 7 },
                { 3, 5 },
                { 4, 4 },
                { 5, 6 },
                { 6, 7 },
                { 7, 5 }
            };

            // Prizes below FirstWheelPrizeId are dropped; the identity Select only narrows each
            // element to the base Slot231WheelItem type.
            _wheelPrizes = prizes
                .Where(x => x.id >= FirstWheelPrizeId)
                .Select<Slot231BonusPrizeMessage, Slot231WheelItem>(x => x)
                .ToList();
        }

        private WheelInfo GetOuterWheelInfo()
        {
            return GetWheelInfo(0);
        }

        private WheelInfo GetInnerWheelInfo()
        {
            return GetWheelInfo(1);
        }

        /// <summary>
        /// Builds a new WheelInfo on each call from the wheel's config entry (timings and sector
        /// count) with an empty Properties bag; index 0 is outer and 1 is inner.
        /// </summary>
        private WheelInfo GetWheelInfo(int index)
        {
            WheelConfig wheelConfig = _config.Wheels[index];
            return new WheelInfo
            {
                Index = index,
                StartDuration = wheelConfig.StartDuration,
                StopDuration = wheelConfig.StopDuration,
                RotationDuration = wheelConfig.RotationDuration,
                RotationFrequency = wheelConfig.RotationFrequency,
                SectorsCount = wheelConfig.SectorsCount,
                Properties = new Dictionary<string, object>()
            };
        }

        /// <summary>
        /// Collects each distinct free-spin count in ascending order; duplicate counts across
        /// prizes yield one sector value.
        /// </summary>
        private List<int> GetMultipliers(List<Slot231WheelItem> prizes)
        {
            return prizes
                .Select(x => x.freeSpinsNumber)
                .Distinct()
                .OrderBy(x => x)
                .ToList();
        }

        /// <summary>
        /// Pads the list in place by re-appending a middle run of values. Example: counts
        /// [5,8,10,12,15] with 8 sectors gives 3 to add, start (5−3)/2=1, so [8,10,12] are
        /// appended. Indexes stay in range only while the list holds at least half the sector
        /// count.
        /// </summary>
        private List<int> AlignMultipliersCountToSectorsCount(List<int> multipliers)
        {
            if (multipliers.Count < InnerSectorsCount)
            {
                int elementToDuplicateCount = InnerSectorsCount - multipliers.Count;
                int startElementIndex = (multipliers.Count - elementToDuplicateCount) / 2;
                for (int i = 0; i < elementToDuplicateCount; i++)
                {
                    multipliers.Add(multipliers[startElementIndex + i]);
                }
            }

            return multipliers;
        }

        /// <summary>
        /// The response argument is not read; the sector layout depends only on the prizes and the
        /// config.
        /// </summary>
        public override void InitializeStartMessage(IRoundMessage initMessage, Slot231BonusResponse response)
        {
            var aligned = AlignMultipliersCountToSectorsCount(GetMultipliers(_wheelPrizes));
            var updatedIndexList = new List<int>();
            var updatedValues = new List<int>();
            for (int i = 0; i < InnerSectorsCount; i++)
            {
                updatedIndexList.Add(i);
                updatedValues.Add(aligned[i]);
                // Dictionary.Add rejects existing keys, so a second call on the same instance
                // throws.
                _innerIndexToCountMap.Add(i, aligned[i]);
            }

            initMessage.SetValue("WheelSectorsIndexes", updatedIndexList);
            initMessage.SetValue("WheelSectorsValues", updatedValues);
        }

        /// <summary>
        /// Restoring rebuilds the same sector layout inside a Continue round message wrapped in a
        /// next-round message named "Wheels".
        /// </summary>
        public override INextRoundMessage CreateRestoreMessages(Slot231BonusResponse restore)
        {
            var startRoundMessage = new RoundMessage(MessageResult.Continue);
            InitializeStartMessage(startRoundMessage, restore);
            var restoreMessage = new NextRoundMessage(1, startRoundMessage);
            restoreMessage.Name = "Wheels";
            return restoreMessage;
        }

        /// <summary>
        /// Yields lazily: the finish message and the free-spins event happen only when the caller
        /// keeps enumerating past the wheels message.
        /// </summary>
        public override IEnumerable<IMessageCore> ConvertResponseToMessage(Slot231BonusResponse response, int localSelection)
        {
            var wheelsMessage = new RoundMessage(MessageResult.Final);
            // Math.Round uses banker's rounding by default, so a level amount of 12.0 gives prize
            // id 12 and 12.5 gives 12.
            var prizeId = (int)Math.Round(response.levelAmount);
            var wheelInfo = GetOuterWheelInfo();
            wheelsMessage.DynamicActions.Add("StartWheel", _wheelHelper.GetStartWheelAnimation(wheelInfo, response,
                MiniGameEngine));
            // Both wheels start from the same response but stop on different sectors: the outer
            // one by the prize's mode, the inner one by its count.
            wheelsMessage.DynamicActions.Add("StopWheel", _wheelHelper.GetStopWheelAnimation(wheelInfo, GetFsCombinationSectorIndex(prizeId)));
            var wheel1Info = GetInnerWheelInfo();
            wheelsMessage.DynamicActions.Add("StartWheel1", _wheelHelper.GetStartWheelAnimation(wheel1Info, response,
                MiniGameEngine));
            wheelsMessage.DynamicActions.Add("StopWheel1", _wheelHelper.GetStopWheelAnimation(wheel1Info, GetFsCountSectorIndex(prizeId)));

            SetPrizesStates(wheelsMessage, prizeId);

            yield return wheelsMessage;

            if (response.GetBonusState() == BonusState.BonusPrizeDistribution)
            {
                var finishMessage = new RoundMessage(MessageResult.Final);
                finishMessage.Result = MessageResult.FinishMinigame;
                yield return finishMessage;

                var prize = GetPrizeById(prizeId);
                // The event fires after the finish message is handed out, carrying the prize's
                // mode, count and a progress of zero.
                OnStartFreeSpins?.Invoke(prize.freeSpinModeId, prize.freeSpinsNumber, DefaultProgressValue);
            }
        }

        /// <summary>
        /// Each of the three keys gets "win" when the prize's mode includes that feature, otherwise
        /// "dim".
        /// </summary>
        private void SetPrizesStates(RoundMessage message, int prizeId)
        {
            int fsMode = GetPrizeById(prizeId).freeSpinModeId;
            message.SetValue("fs_multi", GetPrizeState(fsMode, FreeSpinsFeature.fs_multipliers));
            message.SetValue("fs_tall", GetPrizeState(fsMode, FreeSpinsFeature.fs_crazy_chip));
            message.SetValue("fs_random", GetPrizeState(fsMode, FreeSpinsFeature.fs_streaks));
        }

        private string GetPrizeState(int fsMode, FreeSpinsFeature feature)
        {
            return Slot231SharedConsts.FreeSpinsFreatures[fsMode].Contains(feature) ? "win" : "dim";
        }

        /// <summary>
        /// Converts the matching map key k into SectorsCount − k, counting sectors in the opposite
        /// direction; e.g. with 8 sectors and mode 7 found at key 2 the stop index is 6.
        /// </summary>
        private int GetFsCombinationSectorIndex(int prizeId)
        {
            return OuterSectorsCount - GetDictionaryKeyByValue(_outerIndexToFsMap, GetPrizeById(prizeId).freeSpinModeId);
        }

        private int GetFsCountSectorIndex(int prizeId)
        {
            return InnerSectorsCount - GetDictionaryKeyByValue(_innerIndexToCountMap, GetPrizeById(prizeId).freeSpinsNumber);
        }

        /// <summary>
        /// First throws InvalidOperationException when no entry holds the value; when several do,
        /// the first one enumerated wins.
        /// </summary>
        private int GetDictionaryKeyByValue(Dictionary<int, int> dictionary, int value)
            => dictionary
                .Where(x => x.Value == value)
                .Select(x => x.Key)
                .First();

        /// <summary>
        /// Single throws unless exactly one kept prize has this id, including ids below
        /// FirstWheelPrizeId.
        /// </summary>
        private Slot231WheelItem GetPrizeById(int id)
        {
            return _wheelPrizes
                .Single(x => x.id == id);
        }

        public void Initialize(Slot231BonusResponse response, GameComponent scene)
        {
        }
    }
}
