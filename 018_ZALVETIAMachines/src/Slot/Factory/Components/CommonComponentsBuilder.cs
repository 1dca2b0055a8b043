/*
 * Assembles the ordered list of slot components for a machine, with each step a virtual hook that
 * a subclass can override, replace or leave empty. BuildComponents creates the footer first and
 * clears the list. It then calls the hooks in a fixed order, each appending its components. Last,
 * it moves the footer to index 0 and calls BuildAdditionalComponents, so subclass extras land
 * after everything else. GetComponents hands out an array snapshot of the list, and Dispose
 * disposes every listed component and empties the list.
 */
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class CommonComponentsBuilder : CommonComponentsBuilderBase
    {
        /// <summary>
        /// Shared by every Build hook. The order of the Add calls is the order GetComponents
        /// returns, except that the footer is moved to the front.
        /// </summary>
        protected readonly List<ISlotComponent> _components = new List<ISlotComponent>();

        public override void BuildComponents()
        {
            // Has to come before BuildGameLogicComponentListener, which passes FooterComponent to
            // SpinGameLogicComponentListener. Without this, that listener would get whatever the
            // property held before.
            FooterComponent = BuildFooterComponent();

            // Clearing makes a repeated call rebuild the list instead of appending a second set.
            // It does not dispose the components that were already in the list.
            _components.Clear();
            BuildIconRenderObjectComponent();
            BuildAnimRenderObjectComponent();
            BuildLineRendererComponent();
            BuildGameLogicComponent();
            BuildCommonFeatureComponent();
            BuildIconEnumeratorComponent();
            BuildSpinSoundModelsComponent();
            BuildGameLogicComponentListener();
            BuildAnticipatorsActivatorComponent();
            BuildIconModelComponent();
            BuildReelEngineComponent();
            BuildSlotCenteringComponent();
            BuildScaleComponent();
            BuildLandingAnimators();
            BuildWildActivatorComponent();
            BuildExtraWinComponents();
            BuildExperienceAndEvenSendersComponents();
            BuildActionPlanBuilderComponent();
            BuildScatterGameComponent();
            BuildStartSlotAnimationComponent();
            BuildLineCountComponent();
            BuildBonusGameComponent();
            BuildReelsTouchAreaComponent();

            // The insert comes after all the hooks, so the footer is first in GetComponents
            // whatever order the hooks run in. With the default hooks, IconRenderObjectComponent
            // moves from index 0 to index 1.
            _components.Insert(0, FooterComponent);
            // Called after the footer insert, so anything a subclass adds here follows every
            // standard component.
            BuildAdditionalComponents();
        }

        protected virtual void BuildAnimRenderObjectComponent()
        {
            _components.Add(new AnimRenderObjectComponent());
        }

        protected virtual void BuildIconRenderObjectComponent()
        {
            _components.Add(new IconRenderObjectComponent());
        }

        protected virtual void BuildLineRendererComponent()
        {
            _components.Add(new LineRendererComponent());
        }

        protected virtual void BuildBonusGameComponent()
        {
            _components.Add(new StartBonusComponent(true));
        }

        protected virtual void BuildIconEnumeratorComponent()
        {
            _components.Add(new IconEnumeratorComponent());
        }

        protected virtual void BuildGameLogicComponentListener()
        {
            _components.Add(new SpinGameLogicComponentListener(FooterComponent));
        }

        protected virtual void BuildLineCountComponent()
        {
            _components.Add(new LineCountComponent());
        }

        protected virtual void BuildGameLogicComponent()
        {
            _components.Add(new BaseGameLogicComponent());
        }

        protected virtual void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new AnticipatorsActivatorComponent());
        }

        public virtual void BuildIconModelComponent()
        {
            _components.Add(new DefaultIconModelComponent());
        }

        protected virtual void BuildWildActivatorComponent()
        {
            // Wild icons are read from GetSlotParameters at build time, so the slot parameters
            // must be ready before BuildComponents runs.
            _components.Add(new CommonWildActivatorComponent(5, GetSlotParameters().WildIcons, 2));
        }

        /// <summary>
        /// The mega and big win pair comes first through its own hook. Overriding
        /// BuildMegaBigWinComponents therefore changes only those two and keeps the rate-us,
        /// level-up and double-XP components.
        /// </summary>
        protected virtual void BuildExtraWinComponents()
        {
            BuildMegaBigWinComponents();
            _components.Add(new RateUsComponent());
            _components.Add(new LevelUpComponent());
            _components.Add(new FreeDoubleXpComponent());
        }

        protected virtual void BuildMegaBigWinComponents()
        {
            // Mega win is added before big win, so it precedes big win in GetComponents.
            _components.Add(new MegaWinComponent());
            _components.Add(new BigWinComponent());
        }

        protected virtual void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent());
        }

        protected virtual void BuildScaleComponent()
        {
            _components.Add(new ScaleComponent(new Vector2D(0f, 28f)));
        }

        protected virtual void BuildReelEngineComponent()
        {
            _components.Add(new ReelEngineComponent());
        }

        protected virtual void BuildSpinSoundModelsComponent()
        {
            _components.Add(new SpinSoundModelsComponent());
        }

        public virtual void BuildReelsTouchAreaComponent()
        {
            _components.Add(new ReelsTouchAreaComponent());
        }

        protected virtual void BuildCustomCheatComponent()
        {
            _components.Add(new CustomCheatComponent());
        }

        protected virtual void BuildSlotCenteringComponent()
        {
            _components.Add(new SlotCenteringComponent());
        }

        /// <summary>
        /// Empty by default, like the other bodiless hooks below. In this base class these steps
        /// add nothing, and a subclass overrides them to append its own components at that point in
        /// the order.
        /// </summary>
        protected virtual void BuildScatterGameComponent()
        {

        }

        protected virtual void BuildAdditionalComponents()
        {

        }

        protected virtual void BuildExperienceAndEvenSendersComponents()
        {

        }

        protected virtual void BuildStartSlotAnimationComponent()
        {
        }

        protected virtual void BuildCommonFeatureComponent()
        {
        }

        /// <summary>
        /// Virtual, so a subclass can return a derived footer such as
        /// FooterWithoutLinesNoStateMachineComponent. The result is stored in FooterComponent and
        /// also placed at the head of the list.
        /// </summary>
        protected virtual FooterComponent BuildFooterComponent()
        {
            return new FooterComponent();
        }

        protected virtual void BuildLandingAnimators()
        {
        }

        /// <summary>
        /// Lets subclasses read a custom config of type T for the given sub-game id from the static
        /// ReelsEngineConfigManager on VideoSlot.
        /// </summary>
        protected T GetCustomGameConfig<T>(int subGameId) where T : ICustomGameConfig, new()
        {
            return ZALVETIA.Machines.VideoSlot.VideoSlot.ReelsEngineConfigManager.GetCustomConfig<T>(subGameId);
        }

        public override ISlotComponent[] GetComponents()
        {
            // ToArray copies the list, so callers cannot change the builder's contents. Before
            // BuildComponents this gives an empty array.
            return _components.ToArray();
        }

        public override void Dispose()
        {
            // Disposes in list order, with the footer first. Clearing afterwards makes a later
            // GetComponents return an empty array and a second Dispose do nothing.
            foreach (var component in _components)
            {
                component.Dispose();
            }

            _components.Clear();
        }
    }
}
