/*
 * Builds the respin animation sequences for this slot by extending the default respins builder.
 * Each override composes interval actions from the feature animation object, often around the base
 * class's own animation for the same step. The parser reads icon lists from the current spin
 * result held by the shared context. The slot params supply the icon ids used for matching and for
 * retagging drawn icons. Wilds are restored on recovery, applied when respins end and cleared
 * through StopReSpinAnimation, which the owning component calls when a new spin request begins.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot100
{
    using System.Collections.Generic;
    using System.Linq;
    using ZALVETIA.Machines.Slot.RespinsSlot;
    using Evtero.Actions.Interval;
    using ReelsEngine.BaseGame;
    using static ReelsEngine.BaseGame.ActionPlans;
    using ReelsEngine.BaseGame.ReelNetAPI;

    internal class JackAndBeanReSpinsAnimationBuilder : DefaultRespinsAnimationBuilder
    {
        /// <summary>
        /// Source of the current SpinResult and of the GameEnvironment whose ReelEngine and sound
        /// models the animations here use.
        /// </summary>
        private readonly RespinsAnimationContext _context;
        private readonly JackAndBeanSlotParams _parameters;
        private readonly JackAndBeanFeatureResponsParser _parser;
        private readonly JackAndBeanReSpinFeatureAnimation _feature;

        public JackAndBeanReSpinsAnimationBuilder(
            BaseActionPlanBuilder actionPlanBuilder,
            RespinsAnimationContext context,
            JackAndBeanReSpinFeatureAnimation feature,
            JackAndBeanFeatureResponsParser parser,
            JackAndBeanSlotParams parameters)
            : base(actionPlanBuilder, context)
        {
            _context = context;
            _feature = feature;
            _parser = parser;
            _parameters = parameters;
        }

        public override AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current)
        {
            var oldIcons = _parser.GetOldIcons(_context.SpinResult);
            // The flag is true only when the response carries no free spins, and the sequence
            // lists the sound restore before the wilds are redrawn.
            return new SequenceInterval(
                _feature.RestoreBgSound(_context.GameEnvironment, current.FreeSpins.Count == 0),
                _feature.RecoveryWilds(oldIcons, _context.GameEnvironment.ReelEngine));
        }

        public override AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current)
        {
            // Takes the first icon matching RespinIconId, so the spin result must contain at least
            // one such icon or indexing [0] fails.
            var oldIcon = _context.SpinResult.FindIcons(_parameters.RespinIconId)[0];
            var newIcons = _parser.GetNewIcons(_context.SpinResult);
            // Retags each new icon to RespinWildId before BeansAnimation is built, so that
            // animation receives icons already carrying the wild drawable index.
            foreach (var icon in newIcons)
            {
                icon.DrawableIndex = _parameters.RespinWildId;
            }
            // The feature's bean animation comes first, then the default begin-respins animation.
            return new SequenceInterval(
                _feature.BeansAnimation(oldIcon, newIcons, _context.GameEnvironment.ReelEngine),
                base.StopToBeginRespinsAnimation(current));
        }

        public override AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current)
        {
            var newIcons = _parser.GetNewIcons(_context.SpinResult);
            var allIcons = _parser.GetAllIcons(_context.SpinResult);
            var list = new List<AbstractIntervalAction>();
            // All returns true for an empty sequence, so ShowReSpinInfo is also added when
            // GetAllIcons yields nothing.
            if (allIcons.All(x => x.DrawableIndex == _parameters.RespinWildId))
            {
                list.Add(_feature.ShowReSpinInfo());
            }
            // The beanstalk animation for the new icons runs in parallel with the default request
            // animation, after any respin info.
            list.Add(
                new ParallelInterval(
                    _feature.BeanstalkAnimation(newIcons, _context.GameEnvironment.ReelEngine),
                    base.RespinsToMakeRequestAnimation(current)));
            return new SequenceInterval(list);
        }

        public override AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current)
        {
            // With free spins still pending the default end animation plays; otherwise only the
            // start-spin sound is faded out, and ApplyWilds follows in both cases.
            return new SequenceInterval(
                current.FreeSpins.Count > 0
                    ? base.StopToEndRespinsAnimation(current)
                    : Sounds.FadeStop(_context.GameEnvironment.RegularSpinSoundModel.GetStartSpinSound()),
                _feature.ApplyWilds(_context.GameEnvironment.ReelEngine));
        }

        /// <summary>
        /// Not part of the base builder; the component calls it when a spin request starts from
        /// idle or from free spins, so that leftover wilds are removed.
        /// </summary>
        public void StopReSpinAnimation()
        {
            _feature.ClearWilds(_context.GameEnvironment.ReelEngine);
        }
    }
}
