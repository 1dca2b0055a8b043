/*
 * Configures a slot game built mostly from Slot101 and Slot102 components. Each override appends
 * to the inherited _components list or returns a single footer, bet manager or parameters object.
 * GetSlotParameters both returns a Slot101SlotParams and caches it in _parameters. The experience
 * step then reads that cached object for the super-symbol draw order and the stacked wild
 * activator. That step therefore needs GetSlotParameters to have been called earlier on the same
 * builder; otherwise _parameters is null when it is read.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot101;
using ZALVETIA.Machines.Slot.Slot.Slot101.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot101.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot101.MysteryWilds;
using ZALVETIA.Machines.Slot.Slot.Slot102;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot102;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot120Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Replaced on every GetSlotParameters call, so readers see the most recent instance.
        /// </summary>
        private Slot101SlotParams _parameters;

        protected override void BuildWildActivatorComponent()
        {
            _components.Add(new Slot101WildActivatorComponent());
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The assignment expression stores the new instance and also yields it as the return
            // value.
            return _parameters = new Slot101SlotParams();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent(null));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new AlternativeFreeSpinsBgSoundComponent(new[] { "fs_bg_sound" }));
            _components.Add(new CustomAnticipatorsReelSoundModelComponent());
            // The super symbols' ComplexIndex values come first, then the fixed ids 13, 14, 16,
            // 18, 17 and 15 in that order. For example, super symbols with indexes 20 and 21 give
            // 20, 21, 13, 14, 16, 18, 17, 15.
            _components.Add(new UpperOrderedIconsDrawOrderComponent(_parameters.SuperSymbols.Select(x => x.ComplexIndex)
                .Concat(new[] { 13, 14, 16, 18, 17, 15 }).ToList()));
            _components.Add(new Slot101FreeSpinsBgComponent());
            _components.Add(new Slot101CrabWildsComponent());
            _components.Add(new Slot101WhaleWildsComponent());

            _components.Add(new Slot101JackpotIconComponent());
            _components.Add(new Slot101JackpotPanelComponent());
            _components.Add(new RandomSlotSoundsComponent(false));

            // Receives the same cached parameters object that fed the draw-order list above.
            _components.Add(new Slot101StackedWildActivatorComponent(_parameters, new Slot101StackedWildActivator()));

            _components.Add(new TotalWinAnimationComponent(FooterComponent));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<Slot101ActionPlanBuilder>());
        }

        protected override void BuildGameLogicComponentListener()
        {
            // Ties the auto-spins listener to the inherited FooterComponent.
            _components.Add(new CustomAutoSpinsListener(FooterComponent));
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new Slot101FooterComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            // Keeps the base anticipator components and appends the Slot101 activator after them.
            base.BuildAnticipatorsActivatorComponent();
            _components.Add(new Slot101AnticipationActivatorComponent());
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            return PostConstructionFactory.Create(() => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotPopupComponent("default", "slot/popups/start-slot/scene.object"));
        }

        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show", "slot/popups/megawin/scene.object", "show", 0.5f));
        }

        protected override void BuildSpinSoundModelsComponent()
        {
            _components.Add(new NReelSpinSoundComponent(5));
        }
    }
}
