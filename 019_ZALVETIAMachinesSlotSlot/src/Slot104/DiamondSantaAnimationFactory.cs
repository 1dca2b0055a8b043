using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Tools;
using ZALVETIA.Machines.Slot.SlotCommon;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    internal class DiamondSantaAnimationFactory
    {
        private readonly BaseActionPlanBuilder _actionPlanBuilder;
        private readonly DiamondSantaRespinsWildActivator _wildActivator;
        private readonly DiamondSantaRespinsAnimationActivator _animationActivator;
        private readonly DiamondSantaSlotParameters _parameters;
        private readonly IEventAggregator _eventAggregator;

        public DiamondSantaAnimationFactory(BaseActionPlanBuilder actionPlanBuilder,
                                          DiamondSantaSlotParameters parameters,
                                          DiamondSantaRespinsWildActivator wildActivator,
                                          DiamondSantaRespinsAnimationActivator animationActivator,
                                          IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _actionPlanBuilder = actionPlanBuilder;
            _wildActivator = wildActivator;
            _animationActivator = animationActivator;
            _parameters = parameters;
        }

        public void RespinRecovery(List<int> restoredIndexes)
        {
            // A null or empty list returns at once, without posting the popup message.
            if (restoredIndexes == null || restoredIndexes.Count <= 0)
            {
                return;
            }

            _eventAggregator.SendMessageAsync(new PopupIsOpened());
            var icons = restoredIndexes.Select(x => x % _parameters.SlotColumns)
                                       .Distinct()
                                       .Select(x => new IconIndex(x, 0, _parameters.ExpandengWildIcon, true))
                                       .ToList();
            // Sets one bit per reel; reels 2 and 3 give 0b1100, which is 12.
            int reelCollector = icons.Aggregate(0, (current, icon) => current | (1 << icon.Reel));

            // Strange condition for the game #104 but designer says that it should works exactly this way.
            if ((reelCollector & _parameters.BigWildMask) == _parameters.BigWildMask)
            {
                _wildActivator.StickOnBigWild(new IconIndex(2, 0, _parameters.ExpandengWildBigIcon, true));
            }
            else
            {
                _wildActivator.StickOnWilds(icons);
            }
        }

        public AbstractIntervalAction CreateRespinRecoveryAnimation(List<List<int>> viewReels, List<int> restoredIndexes)
        {
            // Recovery is deferred: it runs when the action executes, not when the action is
            // created.
            return new FuncIntervalAction(() => RespinRecovery(restoredIndexes));
        }

        public AbstractIntervalAction CreateBeginRespinAnimation(ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new EmptyIntervalAction();
        }

        public AbstractIntervalAction CreateStopRespinPlan(List<List<int>> viewReels,
                                                         ReelsEngine.ReelEngine reelEngine,
                                                         IAnticipationConfig config,
                                                         ISpinConfig spinConfig,
                                                         IReelSoundModel sounds)
        {
            return _actionPlanBuilder.BuildStopAnticipatedSpinPlan(viewReels, config, spinConfig, sounds);
        }

        public AbstractIntervalAction CreateRespinWinAnimation(List<Line> winLines,
                                                             List<List<int>> viewReels,
                                                             ISpinConfig config,
                                                             IReelSoundModel sounds)
        {
            var wildIcons = new List<IconIndex>();
            int reelCollector = 0;
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    // The first expanding-wild id found in a reel adds one wild at that cell and
                    // marks the reel, and the break skips the rest of that reel, so each reel
                    // gives at most one wild.
                    if (viewReels[i][j] == _parameters.ExpandengWildId)
                    {
                        wildIcons.Add(new IconIndex(i, j, _parameters.ExpandengWildIcon, true));
                        reelCollector |= (1 << i);
                        break;
                    }
                    // ExpandedWildId cells only mark their reel for the big-wild mask and add no
                    // icon; they are seen only above the first expanding-wild id in the same reel.
                    if (viewReels[i][j] == _parameters.ExpandedWildId)
                    {
                        reelCollector |= (1 << i);
                    }
                }
            }

            // Built before the check so that, when no new expanding wild landed, the plain line
            // animation is returned on its own.
            var splashAction = _actionPlanBuilder.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds);
            if (wildIcons.Count == 0)
            {
                return splashAction;
            }

            var actions = new List<AbstractIntervalAction>();
            // Order matters: popup message, stop the current wilds, expand the new ones,
            // optionally expand the big wild, and finally the line animation only if there are win
            // lines.
            actions.Add(new FuncIntervalAction(() => _eventAggregator.SendMessageAsync(new PopupIsOpened())));
            actions.Add(_wildActivator.StopWilds());
            actions.Add(_wildActivator.ExpandWilds(wildIcons));
            // Same mask rule as recovery, except that here the big wild expands after the single
            // wilds rather than instead of them.
            if ((reelCollector & _parameters.BigWildMask) == _parameters.BigWildMask)
            {
                actions.Add(_wildActivator.ExpandBigWild(new IconIndex(2, 0, _parameters.ExpandengWildBigIcon, true)));
            }
            if (winLines.Count > 0)
            {
                actions.Add(splashAction);
            }
            return new SequenceInterval(actions);
        }

        public AbstractIntervalAction CreateLastWinAnimation(List<Line> winLines,
                                                           List<List<int>> viewReels,
                                                           bool nextSpinWillBeFree,
                                                           ISpinConfig config,
                                                           IReelSoundModel sounds)
        {
            // Wilds are always stopped and the respin background sound always stopped with the
            // flag, but lines are animated only when the next spin is free; otherwise an empty
            // action takes their place.
            return new SequenceInterval(
                _wildActivator.StopWilds(),
                nextSpinWillBeFree ? _actionPlanBuilder.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds) : new EmptyIntervalAction(),
                _animationActivator.StopRespinBgSound(nextSpinWillBeFree));
        }

        public AbstractIntervalAction CreateStartRespinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            // Runs strictly in order: background sound, respin info, wild play, then the regular
            // start-spin plan.
            return new SequenceInterval(
                _animationActivator.StartRespinBgSound(),
                _animationActivator.ShowRespinInfo(),
                _wildActivator.PlayWilds(),
                _actionPlanBuilder.BuildStartSpinPlan(config, sounds, anticipatorConfig));
        }

        public AbstractIntervalAction CreateEndOfRespinAnimation(List<List<int>> viewReels)
        {
            return _wildActivator.ApplyWilds();
        }
    }
}
