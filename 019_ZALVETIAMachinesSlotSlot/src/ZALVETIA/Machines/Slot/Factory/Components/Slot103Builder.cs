/*
 * Assembles the component list for the slot using JekyllsJackpotGraphicsSlotParams, which here
 * sets only the bonus icon and scene version. Other settings, such as StackedIcons, come from the
 * params type itself. The reel engine step reads those params: the braking offset passed to the
 * reel engine component is the length of the longest stacked icon. Footer, bet manager,
 * anticipators and big/mega win popups take the same forms as in the other slot builders here.
 */
namespace ZALVETIA.Machines.Slot.Factory.Components
{
    using System.Collections.Generic;
    using System.Linq;
    using ZALVETIA.Machines.Managers;
    using ZALVETIA.Machines.Managers.VideoSlot;
    using ZALVETIA.Machines.Slot.ReferenceAnticipators;
    using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.ExtraWinsComponents;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.Slot.Slot77;
    using ZALVETIA.Machines.Slot.Slot.Slot102;
    using ZALVETIA.Machines.Slot.Slot.Slot103;
    using ZALVETIA.Machines.Slot.SlotCommon;
    using ContentSystem.Scenes;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common;

    public class Slot103Builder : CommonGameStateMachineBuilder
    {
        private readonly JekyllsJackpotGraphicsSlotParams _parameters;

        public Slot103Builder()
        {
            // StackedIcons is left to the params type and read later by BuildReelEngineComponent.
            _parameters = new JekyllsJackpotGraphicsSlotParams
            {
                BonusIcons = new List<int> { 14 },
                SceneVersion = SceneVersion.v2012
            };
        }

        protected override FooterComponent BuildFooterComponent()
        {
            // Footer without lines, as in the other builders here.
            return new FooterWithGameStateMachine<FooterWithoutLines>();
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters;
        }

        /// <summary>
        /// Empty override, so this slot adds no wild activator component.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new JekyllsJackpotIconModelComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();

            // The fast cash component goes in right after the base components, before the sound
            // and draw-order components.
            _components.Add(new JekyllsJackpotFastCashComponent());
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new CustomAnticipatorsReelSoundModelComponent());
            _components.Add(new RandomSlotSoundsComponent());
            _components.Add(new JekyllsJackpotIconsDrawOrderComponent());
        }
        public override GameFeatureManager BuildFeatureManager(
            int gameSubTypeId,
            StartGameResponse startGame,
            GameSession gameSession)
        {
            // The lambda builds the bet manager, and the factory also receives the start-game
            // response.
            return PostConstructionFactory.Create<StaticLinesBetManager, StartGameResponse>(
                () => new StaticLinesBetManager(
                    gameSubTypeId,
                    gameSession, EventAggregator),
                startGame);
        }
        protected override void BuildActionPlanBuilderComponent() 
        {
            _components.Add(new JekyllsSantaJackpotActionPlanBuilderComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            // The offset is the largest array Length among StackedIcons, so stacks of lengths 3
            // and 5 give 5. Max throws on an empty sequence, so at least one stacked icon must be
            // defined.
            _components.Add(new BrakingOffsetReelEngineComponent(_parameters.StackedIcons.Max(x => x.Length)));
        }

      
        /// <summary>
        /// Big and mega win use two scene object paths, each paired with "show", plus the float
        /// 0.5f.
        /// </summary>
        protected override void BuildMegaBigWinComponents() 
        {
            _components.Add(
                new CustomExtraWinComponent(
                    "slot/popups/bigwin/scene.object",
                    "show",
                    "slot/popups/megawin/scene.object",
                    "show",
                    0.5f));
        }
    }
}
