/*
 * Assembles a multi-engine slot game: three engines are set up for the reel engine, game state
 * machine and reel touch area, and cheeseburger-named footer, anticipator, icon and free-spins
 * components are added. One CheeseBurgerAnimReelEngineComponent is created in
 * BuildAdditionalComponents, kept in a field, and shared with the regular-spin, bonus, scatter and
 * free-spins animation components. That field is assigned nowhere else, so
 * BuildAdditionalComponents has to run before those four animation steps or they receive null.
 * Slot parameters come from PostConstructionFactory rather than a direct constructor call.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot107;
using ZALVETIA.Machines.Slot.Slot.Slot107.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot110;
using ZALVETIA.Machines.Slot.Slot.Slot110.ProgressPanel;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot107Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Single instance held both in the component list and by four animation components; set
        /// only in BuildAdditionalComponents.
        /// </summary>
        private CheeseBurgerAnimReelEngineComponent _animReelEngineComponent;

        /// <summary>
        /// Empty override: nothing is added at the wild-activator step.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create<CheeseBurgerSlotParams>();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildLineRendererComponent()
        {
            _components.Add(new MultiEngineSingleHolderLineRendererComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            // The same engine count, 3, is also passed to the game state machine and the reel
            // touch area components.
            _components.Add(new MultiEngineWithAnimEngineComponent(3));
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new MultiEngineGameStateMachineComponent(3));
        }

        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(new CheatArea.AnimEngineReelsTouchAreaComponent(3));
        }

        protected override void BuildSpinSoundModelsComponent()
        {
            _components.Add(new MultiEngineAnticipationSpinSoundComponent(8));
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new CheeseBurgerFooterComponent();
        }


        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new CheeseBurgerAnticipatorActivatorComponent());
        }

        protected override void BuildMegaBigWinComponents()
        {
            // Big-win and mega-win popups are each given as a scene path plus the animation name
            // to play, followed by the 0.8f value.
            _components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show", "slot/popups/megawin/scene.object", "show", 0.8f));
        }

        protected override void BuildAdditionalComponents()
        {
            // Base components are added first; the shared animation engine is created here and put
            // into the list before the animation steps hand it out.
            base.BuildAdditionalComponents();
            _animReelEngineComponent = new CheeseBurgerAnimReelEngineComponent();
            _components.Add(_animReelEngineComponent);
            _components.Add(new TotalWinAnimationComponent(this.FooterComponent));
            _components.Add(new CheeseBurgerIconsPositionComponent());
            _components.Add(new AlternativeFreeSpinsBgSoundComponent());
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new CheeseBurgerFreeSpinsPanelComponent());
            _components.Add(new CheeseBurgerChangeWildsIconsComponent());
            _components.Add(new CheeseBurgerFreeSpinsIconStopComponent());
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new CheeseBurgerRegularSpinAnimationComponent(_animReelEngineComponent));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new CheeseBurgerBonusAnimationComponent(_animReelEngineComponent));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new CheeseBurgerScatterAnimationComponent(_animReelEngineComponent));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new CheeseBurgerFreeSpinsAnimationComponent(_animReelEngineComponent));
        }
    }
}
