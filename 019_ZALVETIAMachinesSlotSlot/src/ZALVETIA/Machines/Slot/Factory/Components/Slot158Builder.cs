/*
 * Assembles the components for a multi-engine slot with its own game state machine, response
 * provider, sticky and fixed sticky wilds, and a progress panel. BuildLandingAnimators builds one
 * scatter landing animator array. That array is registered as components and shared by the
 * regular-spin, scatter, free-spins and after-stop-delay components. BuildAdditionalComponents
 * wires the sticky components to the values 32 and 31, which also appear in the sticky draw-order
 * component, and registers the progress panel under id 0.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.StateMachine;
using ZALVETIA.Machines.Slot.Slot.Slot119.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot129;
using ZALVETIA.Machines.Slot.Slot.Slot158;
using ZALVETIA.Machines.Slot.Slot.Slot158.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot158.ProgressPanel;
using ZALVETIA.Machines.Slot.Slot.Slot158.StateMachine;
using ZALVETIA.Machines.Slot.Slot.Slot158.StickyWilds;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Factory.Components
{

    public class Slot158Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Set by BuildLandingAnimators. The regular-spin, scatter and free-spins animation
        /// components all receive this same array, so they get the animator only if that method has
        /// already run.
        /// </summary>
        private BaseLandingAnimationComponent[] _regularSpinsLandingAnimators;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Built through the generic factory overload with no constructor arguments, so no
            // config is involved.
            return PostConstructionFactory.Create<Slot158SlotParams>();
        }

        /// <summary>
        /// Empty override: no wild activator component is added and the base version is not called.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            // Passes 0 followed by the large and small icon sets from Slot158Constants.
            _components.Add(new Slot158IconEnumeratorComponent(0, Slot158Constants.LargeIconSet, Slot158Constants.SmallIconSet));
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot158RegularSpinsAnimationComponent(_regularSpinsLandingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot119ScatterAnimationComponent(_regularSpinsLandingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            // The free-spins animation reuses the regular-spin animator array. This builder
            // creates no separate free-spins animators.
            _components.Add(new Slot158FreeSpinsAnimationComponent(_regularSpinsLandingAnimators));
        }

        protected override void BuildReelEngineComponent()
        {
            // The multi-engine reel engine is created with its flag set to true.
            _components.Add(new MultiEngineReelEngineComponent(true));
        }

        protected override void BuildLandingAnimators()
        {
            // The same two ids, 1 and 13, feed both the landed-icon component and the scatter
            // landing animator.
            var scatterIds = new[] { 1, 13 };

            _components.Add(new LandedIconComponent(scatterIds, new[] { "anticipation" }));

            _regularSpinsLandingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<Slot129ScatterLandingAnimator>(0, false, scatterIds),
            };

            // The delay component is added before the animator it holds, and both refer to the
            // same array instance.
            _components.Add(new AfterStopDelayComponent(_regularSpinsLandingAnimators));
            _components.AddRange(_regularSpinsLandingAnimators);
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new Slot158ProgressiveStartBonusComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new CustomMultiEngineGameStateMachineComponent<Slot158GameStateMachine<SpinResponse>>());
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            return new Slot158ResponseProviderFactory();
        }

        protected override void BuildAdditionalComponents()
        {
            var threeFieldsEngineStickyWildIconInfo = new List<Slot158MultiEngineStickyIconInfo>
            {
                new Slot158MultiEngineStickyIconInfo { EngineId = 1, ReelId = 1, LineId = 1 },
                new Slot158MultiEngineStickyIconInfo { EngineId = 1, ReelId = 3, LineId = 1 },
                new Slot158MultiEngineStickyIconInfo { EngineId = 2, ReelId = 1, LineId = 1 },
                new Slot158MultiEngineStickyIconInfo { EngineId = 2, ReelId = 3, LineId = 1 },
                new Slot158MultiEngineStickyIconInfo { EngineId = 3, ReelId = 2, LineId = 1 },
                new Slot158MultiEngineStickyIconInfo { EngineId = 4, ReelId = 2, LineId = 1 },
                new Slot158MultiEngineStickyIconInfo { EngineId = 5, ReelId = 2, LineId = 1 },
                new Slot158MultiEngineStickyIconInfo { EngineId = 6, ReelId = 2, LineId = 1 }
            };

            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new Slot158FreeSpinsSwitcherComponent());
            // The first list is empty. The array {32, 31} holds the same two values given to the
            // sticky wild and fixed sticky components below.
            _components.Add(new Slot158StickyIconsDrawOrderComponent(new List<int> {  }, new[] { 32, 31 }));
            // Uses 32 and 0, applied to the engines in Slot158Constants.AllEnginesWithFixedWilds.
            _components.Add(new Slot158StickyWildComponent(32, 0, Slot158Constants.AllEnginesWithFixedWilds));
            _components.Add(new Slot158FixedStickyIconComponent(31, threeFieldsEngineStickyWildIconInfo, Slot158Constants.OneFieldsEngineIndexes));
            _components.Add(new Slot158PopupStateManagerComponent());

            // The bonus is given every id in Slot158Constants.SupportedMiniGameIds. The panel view
            // receives 16 and 17, while the panel's own list holds only 16.
            var progressPanelBonus = new Slot158ProgressBonus(EventAggregator).WithIds(Slot158Constants.SupportedMiniGameIds.ToList());
            var progressPanelComponent = new Slot158ProgressPanelComponent(new Slot158ProgressPanel(new Slot158ProgressPanelView(EventAggregator, 16, 17),
                new List<int> { 16 }),
                progressPanelBonus);
            // The progress panel component is registered with id 0.
            _components.Add(progressPanelComponent.WithId(0));

            _components.Add(new Slot158ProgressionStateComponent());
            _components.Add(new Slot158TooltipComponent());
            _components.Add(new Slot158WelcomeSoundComponent());
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new Slot158AlternativeFreeSpinsBgSoundComponent());
            // The background component takes "reel_bg_0" followed by the names "default", "fs" and
            // "respin".
            _components.Add(new CustomBackgroundComponent("reel_bg_0", "default", "fs", "respin"));
        }
    }
}
