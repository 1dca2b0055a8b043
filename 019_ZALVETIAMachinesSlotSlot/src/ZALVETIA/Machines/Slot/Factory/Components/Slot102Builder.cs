/*
 * Assembles the component list for the slot using MoonlightSantaSlotParameters. The constructor
 * fills in the params and then a SecretToIcon mapping that closes over them. The secret symbol,
 * scatter, sticky icon, icon enumerator and draw-order components all read from this one instance.
 * Most build steps append to _components, but the secret symbol animation is inserted right after
 * the reel engine component, so its position depends on what is already in the list. Big and mega
 * win popups use custom scene paths.
 */
namespace ZALVETIA.Machines.Slot.Factory.Components

{
    using System.Collections.Generic;
    using System.Linq;
    using ZALVETIA.Machines.Slot.ReferenceAnticipators;
    using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.ExtraWinsComponents;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.Slot.Slot102;
    using ZALVETIA.Machines.Slot.SlotCommon;
    using ZALVETIA.Machines.Slot.SlotCommon.Slot102;
    using ReelsEngine.BaseGame;
    using Slots.Common;

    public class Slot102Builder : CommonGameStateMachineBuilder
    {
        private readonly MoonlightSantaSlotParameters _parameters;

        public Slot102Builder()
        {
            // Range(4, 8) in LowIcons yields the eight ids 4 through 11, and 17 serves as both
            // SecretIconsEntry and StickyIconId.
            _parameters = new MoonlightSantaSlotParameters
            {
                // Its parts look their scenes up in the older form (V2 scene objects).
                SceneVersion = ContentSystem.Scenes.SceneVersion.V2,
                SlotRows = 4,
                SecretIconId = 13,
                SecretIconsEntry = 17,
                SecretIconsOffset = 15,
                SubstituteDelay = 300,
                StickyIconId = 17,
                PlusOneIcons = new List<int> { 14, 15, 30, 31 },
                GoldSantaIcons = new List<int> { 0, 14, 28, 30 },
                UpperStaticIcons = new List<int> { 16, 1, 15, 0, 14, 17 },
                LowIcons = Enumerable.Range(4, 8).ToList(),
                BonusIcons = new List<int> { 16 }
            };
            // The lambda reads _parameters.SecretIconsOffset at each call, so a later change to
            // the offset changes the mapping.
            _parameters.SecretToIcon = x =>
            {
                switch (x)
                {
                    case 28:
                        return 0;
                    case 29:
                        return 1;
                    case 30:
                        return 14;
                    case 31:
                        return 15;
                    // Other ids subtract the offset. With SecretIconsOffset 15, id 17 maps to 2
                    // and id 20 maps to 5. The fixed cases above cover 28 to 31, which subtraction
                    // would turn into 13 to 16.
                    default:
                        return x - _parameters.SecretIconsOffset;
                }
            };
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters;
        }

        /// <summary>
        /// Empty override, so no wild activator component is added for this slot.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new MoonlightSantaIconModelComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new CustomBonusActionPlanBuilderComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new MoonlightSantaIconEnumeratorComponent(_parameters));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();

            _components.Add(new WelcomeSoundComponent());
            _components.Add(new CustomAnticipatorsReelSoundModelComponent());

            // FindIndex gives the position of the first ReelEngineComponent, and adding 1 places
            // the new component just after it. If none is present, -1 becomes 0 and the component
            // goes to the front.
            var reelEngineComponenttIndex = _components.FindIndex(x => x is ReelEngineComponent) + 1;
            _components.Insert(reelEngineComponenttIndex, new SecretSymbolAnimationComponent(
                new SecretSymbolAnimationBuilder(_parameters), _parameters, FooterComponent));

            // Scatter handling gets the PlusOneIcons list and a scatter animation wrapping a
            // plus-one animation, both given the footer.
            _components.Add(new MoonlightSantaScatterComponent(
                _parameters.PlusOneIcons,
                new MoonlightSantaScatterAnimation(FooterComponent, new PlusOneScatterAnimation(FooterComponent))));

            // Sticky icons are the GoldSantaIcons, animated with StickyIconId from the params.
            _components.Add(new MoonlightSantaStickyIconComponent(
                _parameters.GoldSantaIcons,
                new MoonlightSantaStickyIconAnimation(_parameters.StickyIconId)));

            _components.Add(new UpperOrderedIconsDrawOrderComponent(_parameters.UpperStaticIcons));
            
            _components.Add(new RandomSlotSoundsComponent());
            _components.Add(new MoonlightSantaCustomScatterSoundComponent());
        }

        protected override void BuildMegaBigWinComponents()
        {
            // Big and mega win use two scene object paths, each paired with "show", plus the float
            // 0.5f.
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
