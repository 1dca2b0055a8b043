/*
 * Assembles the component list for the slot using DiamondSantaSlotParameters, set up in the
 * constructor with wild, expanding wild and draw-order ids. The same params instance goes to the
 * icon model, icon enumerator and respins animation components, and it also supplies the
 * draw-order list. The game logic step adds only the respin state machine. Recovery, sticky icons,
 * respin animations and the respin background sound join in the experience step. Respin footer and
 * popup event senders, a respins-aware auto-spin listener and a custom start-slot animation
 * component each get their own step.
 */
namespace ZALVETIA.Machines.Slot.Factory.Components
{
    using System.Collections.Generic;
    using System.Linq;
    using ZALVETIA.Machines.Managers;
    using ZALVETIA.Machines.Managers.VideoSlot;
    using ZALVETIA.Machines.Slot.ReferenceAnticipators;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.ExtraWinsComponents;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.RespinsSlot;
    using ZALVETIA.Machines.Slot.Slot.Slot102;
    using ZALVETIA.Machines.Slot.Slot.Slot104;
    using ZALVETIA.Machines.Slot.SlotCommon;
    using ZALVETIA.Machines.Slot.SlotCommon.Slot102;
    using ZALVETIA.Machines.Slot.SlotEventSenders;
    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common;

    public class Slot104Builder : CommonGameStateMachineBuilder
    {
        private readonly DiamondSantaSlotParameters _parameters;

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithGameStateMachine<FooterWithoutLines>();
        }

        public Slot104Builder()
        {
            // WildIcons holds the two ids also set as ExpandedWildId (12) and ExpandengWildId (2).
            // UpperIconsOrder lists both plus the ExpandengWildIcon (200) and ExpandengWildBigIcon
            // (1200) values. Range(5, 5) makes LowIcons 5 through 9.
            _parameters = new DiamondSantaSlotParameters
            {
                // Its parts look their scenes up in the older form (V2 scene objects).
                SceneVersion = ContentSystem.Scenes.SceneVersion.V2,
                SlotRows = 4,
                WildIcons = new List<IconDescr> { new IconDescr(2), new IconDescr(12) },
                ExpandedWildId = 12,
                ExpandengWildId = 2,
                ExpandengWildIcon = 200,
                ExpandengWildBigIcon = 1200,
                UpperIconsOrder = new List<int> { 1, 2, 0, 200, 1200 },
                LowIcons = Enumerable.Range(5, 5).ToList(),
                BigWildMask = 14,
                BonusIcons = new List<int> { 0 }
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
        /// Empty override, so no wild activator component is added.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildGameLogicComponent()
        {
            // Only the respin state machine is added here, and the respin recovery and animation
            // components come later in the experience step.
            _components.Add(new RespinStateMachineComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new DiamondSantaIconModelComponent(_parameters));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new DiamondSantaActionPlanBuilderComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new DiamondSantaIconEnumeratorComponent(_parameters));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Base components are added before the respin-related ones appended below.
            base.BuildExperienceAndEvenSendersComponents();

            _components.Add(new CustomAnticipatorsReelSoundModelComponent());
            _components.Add(new EndFreeSpinToRespinRecoveryComponent());
            _components.Add(new StickyIconComponent());
            _components.Add(new DiamondSantaRespinsAnimationComponent(_parameters));
            _components.Add(new UpperOrderedIconsDrawOrderComponent(_parameters.UpperIconsOrder));
            // Takes a play name, a stop name and an array of sound names that here holds one
            // entry.
            _components.Add(new RespinsFreeSpinsBgSoundComponent("play", "stop", new [] { "fs_bg_sound" }));
            _components.Add(new RandomSlotSoundsComponent());
        }

        protected override void BuildEventSenders()
        {
            // Same two event senders as in Slot100Builder.
            _components.Add(new RespinFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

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

        protected override void BuildGameLogicComponentListener()
        {
            // The listener is given the footer component held by the base builder.
            _components.Add(new RespinsAutoSpinLogicComponentListener(FooterComponent));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new DiamondSantaStartSlotAnimationComponent());
        }

        public override GameFeatureManager BuildFeatureManager(
            int gameSubTypeId,
            StartGameResponse startGame,
            GameSession gameSession)
        {
            // Built as in Slot100Builder and Slot103Builder: the lambda creates the bet manager
            // and the factory also receives the start-game response.
            return PostConstructionFactory.Create<StaticLinesBetManager, StartGameResponse>(
                () => new StaticLinesBetManager(
                    gameSubTypeId,
                    gameSession, EventAggregator),
                startGame);
        }
    }
}
