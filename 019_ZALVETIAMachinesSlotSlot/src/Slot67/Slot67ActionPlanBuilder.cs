/*
 * Builds the interval-action plans that start and stop the reels for this slot. Reel motion comes
 * from Slot67ActionPlans.Spin, and this class wraps it with line clearing and the start-spin
 * sound. The start plan begins a looping sound. Whichever stop plan CheckAnticipationsBehavior
 * picks ends by fading out that same sound, so the two plans act as a pair around one spin.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.Exceptions;
using ReelsEngine.BaseGame.ReelSummary;
using ReelsEngine.Geometry;
using ReelsEngine.Lines;
using ReelsEngine.Physics;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Utils;
using ReelsEngine.V2ToV3Migration;
using ComponentsExtensions = Evtero.Components.ComponentsExtensions;
using Evtero.Actions.Interval;
using Evtero.Content.Scene.Considerers;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot67
{
    public class Slot67ActionPlanBuilder : BaseActionPlanBuilder
    {
        public Slot67ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        /// <summary>
        /// The steps run in sequence: anticipator animations are stopped and win lines are cleared
        /// before the looping sound starts and the reels begin to move. The speed goes only into
        /// the Y component of the velocity, so SpinSpeed 1200 gives Vector2D(0, 1200).
        /// </summary>
        public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            return new SequenceInterval(
                BuildStopAnticipatorAnimations(anticipatorConfig),
                Line.ClearLines(lineRenderer),
                Sounds.PlayLooping(sounds.GetStartSpinSound()),
                Slot67ActionPlans.Spin.SpinStart(engine, config.SpinStartDelay, new Evtero.Vector2D(0, (float)config.SpinSpeed),
                        config.AccelerationDuration, config.SymbolReels));
        }

        /// <summary>
        /// Picks the stop plan from spinConfig.UseAnticipation alone. The two helpers take the spin
        /// and anticipation configs in opposite argument orders, so keep that in mind when editing
        /// these calls.
        /// </summary>
        public override AbstractIntervalAction CheckAnticipationsBehavior(List<List<int>> viewReels, IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            if (!spinConfig.UseAnticipation)
            {
                return BuildStopRegularSpinPlan(viewReels, spinConfig, anticipationConfig, sounds);
            }
            else
            {
                return BuildStopAnticipatedSpinPlan(viewReels, anticipationConfig, spinConfig, sounds);
            }
        }

        /// <summary>
        /// The fade of the start-spin sound is the second step of the sequence, so the loop keeps
        /// playing until RegularSpinStop has finished.
        /// </summary>
        private AbstractIntervalAction BuildStopRegularSpinPlan(List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipationConfig, IReelSoundModel sounds)
        {
            return new SequenceInterval(
                    Slot67ActionPlans.Spin.RegularSpinStop(engine, config.SpinStopDelay, config.SymbolReels,
                                                           viewReels, anticipationConfig, sounds),
                                                           Sounds.FadeStop(sounds.GetStartSpinSound()));
        }

        /// <summary>
        /// Passes the anticipator activators held by the base class, so the anticipation animations
        /// run during the stop. The sound fades only after the whole anticipated stop completes.
        /// </summary>
        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new SequenceInterval(
                        Slot67ActionPlans.Spin.AnticipationSpinStop(engine, viewReels,
                                                        config, spinConfig, anticipatorActivator, sounds),
                                                        Sounds.FadeStop(sounds.GetStartSpinSound()));
        }
    }
}
