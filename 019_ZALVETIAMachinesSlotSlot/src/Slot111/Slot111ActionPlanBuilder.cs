/*
 * Builds this slot's reel action plans by overriding three steps of the base builder. When the
 * base asks it to insert wild animations, it queues start actions and stop actions. The start
 * actions start the wild activator, hide the stopped icon under the wild, wait the activator's
 * animation length, call the expanded callback and then start the extra wild animation. The stop
 * actions stop the activator and show the icon again. Anticipated spin stops reuse another
 * machine's stop plan and then fade the start-spin sound. A random voice action plays before the
 * line animations.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot94;
using ZALVETIA.Machines.Slot.Components;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot111 {

    internal class Slot111ActionPlanBuilder : BaseActionPlanBuilder {

        /// <summary>
        /// This is the same object as the base wild activator, kept as Slot111WildActivator so
        /// OnExpanded can be called; `as` leaves it null when the passed activator is of another
        /// type.
        /// </summary>
        private readonly Slot111WildActivator _wildActivator;
        private readonly RandomVoiceComponent _randomVoiceComponent;

        public Slot111ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, RandomVoiceComponent randomVoiceComponent) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator) {
            _wildActivator = wildActivator as Slot111WildActivator;
            _randomVoiceComponent = randomVoiceComponent;
        }

        protected override void InsertWildAnimations(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesDataItem item, int closureReel, int wildPosition, int wildIndex, int lineIndex) {
            // Waits exactly AnimationDuration for this wild before OnExpanded runs, so the
            // expanded callback comes at the end of the activator animation started below.
            var delay = new SequenceInterval(
                ActionPlans.Delay(wildActivator.AnimationDuration(closureReel, wildPosition, wildIndex, lineIndex)),
                new FuncIntervalAction(delegate {
                    _wildActivator.OnExpanded(closureReel, wildPosition, wildIndex, lineIndex);
                })
            );
            startWilds.Add(new FuncIntervalAction(delegate {
                wildActivator.Start(closureReel, wildPosition, wildIndex, lineIndex);
            }));
            // Hides the stopped icon so it does not show under the wild animation; the matching
            // stop action makes it visible again.
            startWilds.Add(new FuncIntervalAction(delegate {
                SetWildIconVisibility(closureReel, lineIndex, false);
            }));
            startWilds.Add(delay);
            startWilds.Add(new FuncIntervalAction(delegate {
                StartAdditionalWildAnimation(viewReels);
            }));
            stopWilds.Add(new FuncIntervalAction(delegate {
                wildActivator.Stop(closureReel, wildPosition, wildIndex, lineIndex);
            }));
            stopWilds.Add(new FuncIntervalAction(delegate {
                SetWildIconVisibility(closureReel, lineIndex, true);
            }));
        }

        private void SetWildIconVisibility(int reelnum, int index, bool isVisible) {
            var entity = engine.GetStopedEntity(reelnum, index);
            engine.SetVisible(entity, isVisible);
        }

        /// <summary>
        /// Both steps sit in one SequenceInterval, so the start-spin sound fades only after the
        /// whole anticipation stop sequence has finished.
        /// </summary>
        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds) {
            return new SequenceInterval(
                CabaretRougeActionPlanBuilder.AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
            );
        }
        
        protected override AbstractIntervalAction BuildAnimationBeforeLinesPlay() {
            return _randomVoiceComponent.GetRandomVoiceAction();
        }

    }

}
