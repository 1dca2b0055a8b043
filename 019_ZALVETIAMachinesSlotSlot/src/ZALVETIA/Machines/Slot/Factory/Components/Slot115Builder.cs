/*
 * Assembles a slot game on CommonComponentsBuilder using Slot66Params with a simple footer, sticky
 * wilds, a one-child advanced scatter game, scaling, stacked animations and a random voice
 * component. One RandomVoiceComponent is created in BuildExperienceAndEvenSendersComponents and
 * passed to the action plan builder, so that step must run first or the builder gets null. The
 * bush animation comes from a virtual factory method, so a derived builder can supply another
 * component.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Slot.Slot.Slot115;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot66;
using ZALVETIA.Machines.Slot.Slot.Slot88;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Components;
using ContentSystem.Scenes;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot115Builder : CommonComponentsBuilder
    {

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot66Params
            {
                FooterType = FooterType.Simple,
                SceneVersion = SceneVersion.Version15
            };
        }
        protected override void BuildScatterGameComponent()
        {
            _components.Add(new AdvancedScatterGameComponent(new ScatterType(oneChildOnly: true), true));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return PostConstructionFactory.Create<StaticLinesBetManager, StartGameResponse>(() => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        protected override void BuildWildActivatorComponent()
        {
            _components.Add(new Slot88StickyWildComponent(12));
        }

        protected override void BuildScaleComponent()
        {
            _components.Add(new ScaleComponent(new Vector2D(-30, 12), new Vector2D(1.08f,1.08f)));
        }

        /// <summary>
        /// Set only in BuildExperienceAndEvenSendersComponents; protected, so derived builders can
        /// read it too.
        /// </summary>
        protected RandomVoiceComponent _randomVoiceComponent;

        protected override void BuildActionPlanBuilderComponent()
        {
            // Passes _randomVoiceComponent as it stands at this moment; if that field is still
            // unset, the builder receives null.
            _components.Add(new Slot115ActionPlanBuilderComponent(_randomVoiceComponent));
        }

        /// <summary>
        /// No base call here, so only these three components are added at this step.
        /// </summary>
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // One list object serves as both draw-order arguments.
            var lowWinsIconDrawOrder = new List<int>() { 1 };
            _components.Add(new DefaultIconsDrawOrderComponent(lowWinsIconDrawOrder, lowWinsIconDrawOrder));
            _components.Add(new SingleStackedAnimComponent<Slot115StackedAnimationComponent>());         
            _components.Add(_randomVoiceComponent = new RandomVoiceComponent(7));
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot115FooterComponent();
        }

        protected override void BuildGameLogicComponent()
        {
            // The bush animation is added ahead of the base game logic components, so it comes
            // before them in the list.
            _components.Add(GetBushAnimationComponent());
            base.BuildGameLogicComponent();
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new Slot115StartSlotAnimationComponent("fly"));
        }

        /// <summary>
        /// Virtual so a derived builder can return a different SlotComponent;
        /// BuildGameLogicComponent adds whatever it returns.
        /// </summary>
        protected virtual SlotComponent GetBushAnimationComponent()
        {
            return new Slot115BushAnimComponent();
        }
    }
}
