/*
 * Chooses the win presentation after a spin from the current response, the respins-start condition
 * and the free-spin and autospin state. GetAction returns an empty action when there is neither a
 * paying line nor a scatter. Otherwise CreateAction picks one of four builders: scatter, respin,
 * free spin or regular. Each builder chains line animations, personal-jackpot popups and, where
 * needed, a scatter or respin-trigger animation. The footer is first moved to busy spin when the
 * jackpot has rewards, but the scatter path skips this step. The respin subclass reuses
 * IsRespinsStart and CreateRespinTriggerAnimation.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot355.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.WinLines;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.Shared;
using ZALVETIA.Machines.Slot.SlotCommon;
using IReelSoundModel = ZALVETIA.Machines.Core.Sounds.IReelSoundModel;
using ReelsEngine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.ActionProviders
{
    public class Slot417RegularWinLineActionProvider : Slot355RegularWinLineActionProvider
    {
        /// <summary>
        /// Looked up once in the constructor under the name "IsReSpinsStart" and queried again each
        /// time an action is built. It is protected because the respin subclass depends on it.
        /// </summary>
        protected readonly ICondition IsRespinsStart; 
        private readonly Slot417MainConfig _mainConfig; 
        private readonly IAwardZoneController _awardZoneController;
        private readonly AwardZoneDataProvider _awardZoneDataProvider;

        private readonly Slot417PersonalJackpotWinLinesActionProvider _personalJackpotWinLinesActionProvider;
        /// <summary>
        /// Supplies the personal-jackpot data of the current spin, which decides the footer step
        /// and feeds the jackpot popups.
        /// </summary>
        private readonly IResponseProvider<Slot417MaasSpinModel> _maasSpinResponseProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
        private readonly ISpinStopFooter _footer;

        public Slot417RegularWinLineActionProvider(
            Slot355ReelEngineHelper reelEngineHelper, 
            IResponseProvider<SpinResponse> spinResponseProvider, 
            IReelSoundModel soundModel, 
            IMultiReelEngine reelEngines, 
            ILineModelProvider lineModelProvider,
            IReelsLinesObject reelsLinesObject, 
            IGameConfig gameConfig, 
            ISlotStateProvider slotState, 
            IGraphicsSlotParams slotParams,
            ISlot355ParamsConfig paramsConfig, 
            Slot417PersonalJackpotWinLinesActionProvider personalJackpotWinLinesActionProvider,
            IResponseProvider<Slot417MaasSpinModel> maasSpinResponseProvider, 
            ISpinStopFooter footer,
            ISlotFastSpinConditionProvider fastSpinConditionProvider, 
            IConditionProvider conditionProvider,
            Slot417MainConfig mainConfig, 
            IAwardZoneController awardZoneController, 
            AwardZoneDataProvider awardZoneDataProvider) 
            : base(reelEngineHelper, spinResponseProvider, soundModel, reelEngines, lineModelProvider, reelsLinesObject, gameConfig, slotState, slotParams, paramsConfig)
        {
            _personalJackpotWinLinesActionProvider = personalJackpotWinLinesActionProvider;
            _maasSpinResponseProvider = maasSpinResponseProvider;
            _footer = footer;
            _fastSpinConditionProvider = fastSpinConditionProvider;
            _mainConfig = mainConfig;
            _awardZoneController = awardZoneController;
            _awardZoneDataProvider = awardZoneDataProvider;
            
            IsRespinsStart = conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
        }

        public override AbstractIntervalAction GetAction()
        {
            // When there is no win, a zero-length action is returned and no animation or popup is
            // built.
            if (!HasWinline())
            {
                return new EmptyIntervalAction(0);
            }
            return CreateAction();
        }

        private AbstractIntervalAction CreateAction()
        {
            // The order of checks matters because the first two branches win even during free
            // spins. For example, a free spin that shows a scatter without a respin start goes to
            // CreateScatterAction, not CreateFreeSpinAction. When both the scatter and the respin
            // start are present, the third check sends the spin to the free-spin builder.
            if (_spinResponseProvider.Current.IsScatter && !IsRespinsStart.IsSatisfied())
                return CreateScatterAction();
            if (!_spinResponseProvider.Current.IsScatter && IsRespinsStart.IsSatisfied())
                return CreateRespinAction();
            if (_slotState.IsFreespins || (_spinResponseProvider.Current.IsScatter && IsRespinsStart.IsSatisfied()))
                return CreateFreeSpinAction();
            return CreateRegularSpinAction();
        }

        /// <summary>
        /// Unlike the other builders, there is no footer busy-spin step here. The steps are lines,
        /// then jackpot popups, then the scatter animation, in that order.
        /// </summary>
        private AbstractIntervalAction CreateScatterAction()
        {
            return new SeriesAction(
                CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel),
                _personalJackpotWinLinesActionProvider.ShowAllJackpotPopupsFromWinlines(_maasSpinResponseProvider.Current.PersonalJackpot),
                CreateScatterAnimation(_spinResponseProvider.Current, _soundModel)
            );
        }

        private AbstractIntervalAction CreateRespinAction()
        {
            var actions = new List<AbstractIntervalAction>();
            // Any jackpot reward puts the footer into busy spin before the line animation starts.
            if (_maasSpinResponseProvider.Current.PersonalJackpot.RewardData.Any())
            {
                actions.Add(new FuncIntervalAction(() => _footer.ToBusySpin(), true));
            }
            actions.Add(CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel));
            actions.Add(_personalJackpotWinLinesActionProvider.ShowAllJackpotPopupsFromWinlines(_maasSpinResponseProvider.Current.PersonalJackpot));
            // In free spins the trigger variant gets an empty icon list; outside free spins it
            // gets the scatter icon indexes.
            actions.Add(_slotState.IsFreespins
                ? CreateRespinTriggerAnimation(_spinResponseProvider.Current, _soundModel)
                : CreateFreeSpinRespinTriggerAnimation(_spinResponseProvider.Current, _soundModel));
            return new SeriesAction(actions);
        }

        private AbstractIntervalAction CreateFreeSpinAction()
        {
            var actions = new List<AbstractIntervalAction>();
            if (_maasSpinResponseProvider.Current.PersonalJackpot.RewardData.Any())
            {
                actions.Add(new FuncIntervalAction(() => _footer.ToBusySpin(), true));
            }
            actions.Add(CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel));
            actions.Add(_personalJackpotWinLinesActionProvider.ShowAllJackpotPopupsFromWinlines(_maasSpinResponseProvider.Current.PersonalJackpot));
            // Coming from CreateAction, a satisfied respin start here always means the response
            // has a scatter. When the respin start is not satisfied, the spin is a free spin
            // without a scatter and only the lines and popups are shown.
            if (IsRespinsStart.IsSatisfied())
            {
                actions.Add(_slotState.IsFreespins
                    ? CreateScatterAnimation(_spinResponseProvider.Current, _soundModel)
                    : CreateFreeSpinRespinTriggerAnimation(_spinResponseProvider.Current, _soundModel));
            }
            return new SeriesAction(actions);
        }

        private AbstractIntervalAction CreateRegularSpinAction()
        {
            var actions = new List<AbstractIntervalAction>();
            if (_maasSpinResponseProvider.Current.PersonalJackpot.RewardData.Any())
            {
                actions.Add(new FuncIntervalAction(() => _footer.ToBusySpin(), true));
            }

            // Autospins use the autospin line animation followed by separate jackpot popups.
            // Manual spins get a single regular-line action, which is handed the jackpot provider
            // itself.
            if (_slotState.IsAutospins)
            {
                actions.Add(CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel));
                actions.Add(_personalJackpotWinLinesActionProvider.ShowAllJackpotPopupsFromWinlines(_maasSpinResponseProvider.Current.PersonalJackpot));

            }
            else
            {
                actions.Add(CreateLineAnimation(_spinResponseProvider.Current, _soundModel));
            }
            return new SeriesAction(actions);
        }


        private bool HasWinline()
        {
            // && binds tighter than ||, so this is (lines present and win above zero) or scatter.
            // A scatter with a zero win therefore still counts, while lines with a zero win amount
            // do not.
            return _spinResponseProvider.Current.WinLines.Count > 0 && _spinResponseProvider.Current.WinAmount > 0 || _spinResponseProvider.Current.IsScatter;
        }

        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // Wild, scatter and bonus icon indexes come from the graphics params and are passed,
            // together with "repeated", to the regular line action.
            var wildsIndexes = _slotParams.WildIcons.Select(icon => icon.IconIndex).ToList();
            var scattersIndexes = _slotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList();
            var bonusIndexes = _slotParams.BonusIcons.Select(icon => icon.IconIndex).ToList();
            return new Slot417RegularSpinNoWinLineAction(_maasSpinResponseProvider, _personalJackpotWinLinesActionProvider,
                _mainEngine, _reelEngines.ReelEngines[_paramsConfig.AnimEngineIndex], response.ViewReels,
                response.WinLines, _lineModelProvider.LineModel, _reelsLinesObject, GetRegularSpinConfig(), "repeated", wildsIndexes, bonusIndexes, scattersIndexes,
                soundModelFactory.GetWinSound(), null);
        }

        private AbstractIntervalAction CreateScatterAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // FirstOrDefault gives the first active engine, or null if none is active, and that
            // value is passed on unchanged.
            var activeReel = _reelEngines.ReelEngines.FirstOrDefault(r => r.Active);
            return new Slot417ScatterNoWinLineAction(_mainEngine, _paramsConfig, activeReel, response.ViewReels,
                response.WinLines, _lineModelProvider.LineModel, _reelsLinesObject, GetRegularSpinConfig(),
                "repeated", soundModelFactory.GetWinSound(), soundModelFactory.GetStartSpinSound(),
                _slotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList());
        }
 
        private AbstractIntervalAction CreateFreeSpinRespinTriggerAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            var activeReel = _reelEngines.ReelEngines.FirstOrDefault(r => r.Active);
            return new Slot417RespinTriggerNoWinLineAction(_mainEngine, _paramsConfig, activeReel, response.ViewReels,
                response.WinLines, _lineModelProvider.LineModel, _reelsLinesObject, GetRegularSpinConfig(),
                "repeated", soundModelFactory.GetWinSound(), soundModelFactory.GetStartSpinSound(),
                _slotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList(), _awardZoneController, _awardZoneDataProvider, _mainConfig.Icons.Joker);
        }


        /// <summary>
        /// This variant passes an empty icon list where the free-spin variant passes the scatter
        /// indexes. It is protected so the respin subclass can call it directly.
        /// </summary>
        protected AbstractIntervalAction CreateRespinTriggerAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            var activeReel = _reelEngines.ReelEngines.FirstOrDefault(r => r.Active);
            
            return new Slot417RespinTriggerNoWinLineAction(_mainEngine, _paramsConfig, activeReel, response.ViewReels,
                response.WinLines, _lineModelProvider.LineModel, _reelsLinesObject, GetRegularSpinConfig(),
                "repeated", soundModelFactory.GetWinSound(), soundModelFactory.GetStartSpinSound(),
                new List<int>(), _awardZoneController, _awardZoneDataProvider, _mainConfig.Icons.Joker);
        }

        protected virtual AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // Runs on the animation engine's reel engine, and the win sound is passed for both
            // sound arguments.
            return new Slot417AutoSpinNoWinLineAction(_mainEngine, _reelEngines.ReelEngines[_paramsConfig.AnimEngineIndex], response.ViewReels, response.WinLines, _lineModelProvider.LineModel, _reelsLinesObject, GetRegularSpinConfig(),
                soundModelFactory.GetWinSound(), soundModelFactory.GetWinSound());
        }
    }
}
