/*
 * Assembles a slot game whose door opener, jackpot panel, random multiplier, random wilds and wild
 * reel share one custom Slot113Config and one door opener instance. BuildCustomGameConfig loads
 * the config, and BuildMegaBigWinComponents creates the door opener and jackpot panel. The
 * action-plan, bonus-game and additional steps read those fields, so they must run after both or
 * receive null. After the base build, BuildComponents moves every spin animation component in
 * front of the first wild component.
 */
using System.Linq;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReferenceAnticipators;
using ZALVETIA.Machines.Slot.Slot.Slot113;
using ZALVETIA.Machines.Slot.Slot.Slot88;
using ZALVETIA.Machines.Slot.Slot.Slot94;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot113Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Loaded by BuildCustomGameConfig for the given sub-game id and passed to five components.
        /// </summary>
        private Slot113Config _slotConfig;

        /// <summary>
        /// Created in BuildMegaBigWinComponents and shared by the jackpot panel, random multiplier,
        /// random wild, wild reel and start-bonus components.
        /// </summary>
        private Slot113DoorOpenerComponent _doorOpenerComponent;
        private Slot113JackpotPanelComponent _jackpotPanelComponent;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot113SlotParams();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // Reads _slotConfig and _jackpotPanelComponent, so both must already be set when this
            // step runs.
            _components.Add(new Slot113ActionPlanBuilderComponent(_slotConfig, _jackpotPanelComponent));
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new CustomAutoSpinsListener(FooterComponent));
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }
        
        /// <summary>
        /// Empty override: no wild activator is added here; the random-wild and wild-reel
        /// components are added in BuildAdditionalComponents.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }
        
        protected override void BuildBonusGameComponent()
        {
            _components.Add(new Slot113StartBonusComponent(_doorOpenerComponent));
        }
        
        protected override void BuildEventSenders()
        {
            _components.Add(new Slot113FooterEventSenderCopmonent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
        }

        protected override void BuildMegaBigWinComponents()
        {
            // The assignment inside Add keeps the instance in a field; the door opener is created
            // before the jackpot panel on the next line, which takes it.
            _components.Add(_doorOpenerComponent = new Slot113DoorOpenerComponent());
            _components.Add(_jackpotPanelComponent = new Slot113JackpotPanelComponent(_slotConfig, _doorOpenerComponent));
            _components.Add(new Slot113RandomMultiplierComponent(_slotConfig, _doorOpenerComponent, FooterComponent));
            _components.Add(new MegaWinComponent());
            _components.Add(new BigWinComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new Slot113RandomWildComponent(_slotConfig, _doorOpenerComponent));
            _components.Add(new Slot113WildReelComponent(_slotConfig, _doorOpenerComponent));
            _components.Add(new AnticipatorIconActivatorComponent(1));
            _components.Add(new Slot113AnticipatorIconComponent(Slot113Helper.JACKPOT_ICONS));
            _components.Add(new Slot113AutoSpinSoundComponent());
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            // The sub-game id selects which custom config is loaded; every component that takes
            // _slotConfig gets this one object.
            _slotConfig = GetCustomGameConfig<Slot113Config>(subGameId);
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new ReelEngineComponent(true));
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override FooterComponent BuildFooterComponent()        
        {
            return new FooterWithTotalWinComponent();
        }
        
        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return PostConstructionFactory.Create<StaticLinesBetManager, StartGameResponse>(() => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        /// <summary>
        /// Its random multiplier, random wilds and wild reel wrap the stop transitions' animations as they initialize: the
        /// spin animations, built last, go before the first of them.
        /// </summary>
        public override void BuildComponents()
        {
            base.BuildComponents();
            // ToList takes a snapshot so the matches can be removed from the same list on the next
            // line.
            var animations = _components.OfType<Actions.Lines.Animations.SpinAnimationComponentBase>().ToList();
            // Removes the spin animation components by membership in the snapshot, leaving every
            // other component in place.
            _components.RemoveAll(animations.Contains);
            // The index is taken after removal, and relative order is kept: [A, W1, S1, W2, S2]
            // becomes [A, W1, W2], then S1 and S2 go in at index 1, giving [A, S1, S2, W1, W2]. If
            // no Slot113BaseWildComponent is present, FindIndex returns -1 and InsertRange throws
            // ArgumentOutOfRangeException.
            _components.InsertRange(_components.FindIndex(component => component is Slot113BaseWildComponent), animations);
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotPopupComponent("start", "slot/popups/start-slot/scene.object"));
        }
    }
}
