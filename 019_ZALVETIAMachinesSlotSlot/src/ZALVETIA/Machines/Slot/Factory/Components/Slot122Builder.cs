/*
 * Configures a multi-engine slot game on MultiEngineComponentsBuilder, adding Slot122 components
 * and a response provider factory from the Slot119 namespace. The constructor creates four
 * components up front so the same instances can be shared. The slot stop component receives the
 * reference feature activator and the flying animation, and all of them are later added to
 * _components in the additional-component step. That one stop component is also passed to the
 * regular, bonus, scatter and free-spin animation components, so those animations and the stop
 * logic work on shared objects. The footer event sender comes from a field initializer and joins
 * the list only in the additional-component step.
 */
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot122;
using ZALVETIA.Machines.Slot.Slot.Slot122.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot122.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot122.ReferenceObjects;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot102;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;
using ZALVETIA.Machines.Slot.Slot.Slot119;
using Evtero;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot122Builder : MultiEngineComponentsBuilder
    {
        private Slot122ReferenceFeatureActivator _referenceFeatureActivator;
        private Slot122SlotStopComponent _slotStopComponent;
        private Slot122FliyngAnimationComponent _fliyngAnimationComponent;
        private Slot122ReferenceFlyingBatComponent _referenceFlyingBatComponent;
        private Slot122FooterEventSenderComponent _footerEventSenderComponent = new Slot122FooterEventSenderComponent();

        public Slot122Builder()
        {
            _referenceFeatureActivator = new Slot122ReferenceFeatureActivator();
            _fliyngAnimationComponent = new Slot122FliyngAnimationComponent();
            _referenceFlyingBatComponent = new Slot122ReferenceFlyingBatComponent();
            // Built last because it takes the two instances created just above.
            _slotStopComponent = new Slot122SlotStopComponent(_referenceFeatureActivator, _fliyngAnimationComponent);
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new Slot122StartBonusComponent());
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new Slot122IconModelComponent());
        }

        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(new AnimEngineReelsTouchAreaComponent(0));
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create<Slot122SlotParams>();
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new RandomSlotSoundsComponent(false));
            // Yields the 30 ids from 30 through 59. The same range is rebuilt in BuildEventSenders
            // for the icons cash component.
            var stickyIcons = Enumerable.Range(30, 30);
            // The sticky icon ids are paired with a second array that holds only -1.
            _components.Add(new MultiEngineStickyIconsDrawOrderComponent(stickyIcons.ToList(), new int[] { -1 }));
            // The field-initialized instance is added here rather than in BuildEventSenders.
            _components.Add(_footerEventSenderComponent);
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new Slot122IconCorrector());
            _components.Add(new AlternativeFreeSpinsBgSoundComponent(new[] { "reels_spin_0" }));
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new Slot122ColossalReelFreeSpinsBgComponent());
            _components.Add(new Slot122CustomAnticipatorsReelSoundModelComponent());
            // The constructor-made instances join the list in this order: activator, stop
            // component, then (after the anticipator activator) flying animation and flying bat.
            _components.Add(_referenceFeatureActivator);
            _components.Add(_slotStopComponent);
            _components.Add(new Slot122AnticipatorIconsActivatorComponent(new List<List<int>>() { Slot122Helper.BaseSlotAnticipatedAnimationIconsIds, Slot122Helper.ColossalSlotAnticipatedAnimationIconsIds }));
            _components.Add(_fliyngAnimationComponent);
            _components.Add(_referenceFlyingBatComponent);
            // The view gets the flying bat component and the left and right progressive and
            // empty-icon lists, skips its animation and is named progress_bar_holder. The panel
            // below gets the same progressive lists plus the two positions.
            var slot122ProgressPanelView = new Slot122ProgressPanelView(_referenceFlyingBatComponent, EventAggregator, new List<List<int>>() { Slot122Helper.LeftSlotProgressiveIcons, Slot122Helper.RightSlotProgressiveIcons }, new List<List<int>>() { Slot122Helper.LeftSlotProgressiveEmptyIcons, Slot122Helper.RightSlotProgressiveEmptyIcons }).WithSkipAnimation().WithName("progress_bar_holder");
            var positions = new List<Vector2D> { new Vector2D { X = 0f, Y = -3f }, new Vector2D { X = -5f, Y = 0f } };
            _components.Add(new Slot122ProgressPanelComponent(new Slot122ProgressPanel(slot122ProgressPanelView, new List<List<int>>() { Slot122Helper.LeftSlotProgressiveIcons, Slot122Helper.RightSlotProgressiveIcons }, positions)).WithId(0));
            // Inserted at index 0 after every Add, so this component ends up ahead of the base
            // components and all others in the list.
            _components.Insert(0, new DeinitializeIconsVideoComponent(57));
        }

        public override ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory BuildResponseProviderFactory()
        {
            // Responses come from the provider factory of the Slot119 namespace.
            return new Game119NetAPIProviderFactory();
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new SlotEventSenders.PopupEventSenderComponent());
            var stickyIcons = Enumerable.Range(30, 30);
            _components.Add(new Slot122IconsCashComponent(stickyIcons.ToList()));
        }

        protected override void BuildScaleComponent()
        {
            _components.Add(new ScaleComponent(new Vector2D(-15f, -5), new Vector2D(1.105f, 1.105f)));
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            // Each of the four spin animation components receives the shared stop component built
            // in the constructor.
            _components.Add(new Slot122RegularSpinAnimationComponent(_slotStopComponent));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot122BonusSpinAnimationComponent(_slotStopComponent));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot122ScatterAnimationComponent(_slotStopComponent));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot122FreeSpinAnimationComponent(_slotStopComponent));
        }
    }
}
