using System.Linq;
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot118;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 118 (in the form of 132's builder, which stands on its classes): one game zone
    /// manager shared by its state machine's component, its reels' sounds and the components, its regular and free spins
    /// zones' engines, its config's landing icons and anticipation groups' sounds.
    /// </summary>
    public class Slot118Builder : MultiEngineComponentsBuilder
    {
        /// <summary>One instance, so the state machine's transitions and the components see the same zone.</summary>
        private readonly Slot118GameZoneManager _gameZoneManager = new Slot118GameZoneManager();

        private Slot118Config _customGameConfig;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create<Slot118SlotParams>();
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _customGameConfig = GetCustomGameConfig<Slot118Config>(subGameId);
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotPopupComponent("anim", "slot/popups/start-slot/scene.object"));
        }

        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(new MultiEngineReelsTouchAreaComponent(0));
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot118GameStateMachineComponent(_gameZoneManager));
        }

        protected override void BuildLandingAnimators()
        {
            _components.Add(new LandedIconComponent(_customGameConfig.MixedLandingAnimationIcons.ToList(), "anim", "anticipation"));
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new Slot118ReelSoundModelComponent(_customGameConfig, _gameZoneManager));
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(_gameZoneManager);
        }
    }
}
