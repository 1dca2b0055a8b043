/*
 * Installs this machine's action plan builder into the environment. ProcessEnvironment builds a
 * fast cash line animator from the environment's reel engine, line model, animation name and line
 * renderer. It then sets MachineEnvironment.AbstractActionPlanBuilder to the nested builder, which
 * gets the same engine parts, the graphics params' wild data and that animator. The nested builder
 * keeps the jackpot base's plans and only overrides the step before the win lines, which becomes
 * the random voice component's action. The voice component comes in through the constructor and is
 * passed on unchanged.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot77;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot128
{
    /// <summary>
    /// 128's action plan builder in the environment (its builder hands it 115's random voice;
    /// nothing else makes its fast cash line animator): the jackpot machines' plans, its fast cash lines
    /// shown first by its own animator, and the random voice before the win lines, as 98's plans play it.
    /// </summary>
    internal class Slot128ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private readonly RandomVoiceComponent _randomVoiceComponent;

        public Slot128ActionPlanBuilderComponent(RandomVoiceComponent randomVoiceComponent)
        {
            _randomVoiceComponent = randomVoiceComponent;
        }

        /// <summary>
        /// Each call makes a new animator and builder and replaces whatever builder the environment
        /// held before.
        /// </summary>
        public override void ProcessEnvironment()
        {
            var fastCashLineAnimator = new Slot128FastCashLineAnimator(MachineEnvironment.ReelEngine, MachineEnvironment.LineModel,
                MachineEnvironment.AnimationName, MachineEnvironment.LineRenderObject);
            // The as cast passes null as the bonus params when the graphics params do not
            // implement ICustomBonusGraphicsSlotParams.
            MachineEnvironment.AbstractActionPlanBuilder = new Slot128ActionPlanBuilder(MachineEnvironment.ReelEngine,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName,
                MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator,
                _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, _graphicsSlotParams as ICustomBonusGraphicsSlotParams,
                fastCashLineAnimator, _randomVoiceComponent);
        }

        private sealed class Slot128ActionPlanBuilder : JekyllsJackpotActionPlanBuilder
        {
            private readonly RandomVoiceComponent _randomVoiceComponent;

            public Slot128ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName,
                IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
                List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, ICustomBonusGraphicsSlotParams bonusParams,
                JekyllsJackpotFastCashLineAnimator fastCashLineAnimator, RandomVoiceComponent randomVoiceComponent)
                : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons,
                    wildEnumerator, bonusParams, fastCashLineAnimator)
            {
                _randomVoiceComponent = randomVoiceComponent;
            }

            /// <summary>
            /// No action is cached here: each call asks the voice component again and returns the
            /// action it gives.
            /// </summary>
            protected override AbstractIntervalAction BuildAnimationBeforeLinesPlay()
            {
                return _randomVoiceComponent.GetRandomVoiceAction();
            }
        }
    }
}
