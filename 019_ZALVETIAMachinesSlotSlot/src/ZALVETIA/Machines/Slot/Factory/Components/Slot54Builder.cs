/*
 * Configures Slot54 on CommonComponentsBuilder with a four-row halves layout, a narrow spin
 * button, long and wild icons and a V3 scene. It also replaces the icon model, bonus, start
 * animation, scatter, scale, centering and experience steps. The icon model instance is shared
 * with a resource slot component. The experience step adds a progressive component, hiding of long
 * statics and a draw order list in place of the base components.
 */
using ContentSystem.Scenes;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.Scatter.Selector;
using ZALVETIA.Machines.Slot.Components.StartSlot;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot54;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot54 game components
    /// </summary>
    public class Slot54Builder: CommonComponentsBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterComponent();
        }


        #region GraphicsSlotParamsFactory

        /// <summary>
        /// Builds GraphicsSlotParams
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // All four wild entries (12 to 15) also appear in LongIcons, and every entry and the
            // wild enumerator use 2.
            return new LongIconsSlotParams
            {
                SlotType = SlotType.Halves,
                IsSpinButtonNarrow = true,
                SlotRows = 4,
                OffSet = 4,
                WildEnumerator = new BaseWildEnumerator(2),
                WildIcons = new System.Collections.Generic.List<IconDescr>
                {
                    new IconDescr(12, 2),
                    new IconDescr(13, 2),
                    new IconDescr(14, 2),
                    new IconDescr(15, 2)
                },
                LongIcons = new System.Collections.Generic.List<IconDescr>
                {
                    new IconDescr(4, 2),
                    new IconDescr(5, 2),
                    new IconDescr(6, 2),
                    new IconDescr(7, 2),
                    new IconDescr(12, 2),
                    new IconDescr(13, 2),
                    new IconDescr(14, 2),
                    new IconDescr(15, 2)
                },
                SceneVersion = SceneVersion.V3
            };
        }

        public override void BuildIconModelComponent()
        {
            // One model instance is registered and also passed to ResourceSlotComponent, so both
            // work on the same object. The model is added ahead of the component that uses it.
            var iconModel = new DefaultIconModelComponent();
            _components.Add(iconModel);
            _components.Add(new ResourceSlotComponent(iconModel));
        }

        #endregion

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new AdvancedStartBonusComponent());
        }
        
        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationV3Component());
        }

        protected override void BuildScatterGameComponent()
        {
            _components.Add(new ScatterSelectorComponent());
        }

        protected override void BuildScaleComponent()
        {
            // The scale component gets two vectors, (-30, 12) and (1.08, 1.08).
            _components.Add(new ScaleComponent(new Vector2D(-30,12), new Vector2D(1.08f, 1.08f)));
        }

        /// <summary>
        /// Does not call the base implementation, so only the three components below come from this
        /// step.
        /// </summary>
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // The progressive component takes a name convention, the "slot/advance.object" scene
            // path, and the values 3 and 4.
            _components.Add(new Slot54ProgressiveComponent(new Slot54ProgressiveNameConvention(), "slot/advance.object", 3, 4));
            _components.Add(new HideLongStaticsComponent());
            // The draw-order component receives a list holding the single id 0.
            _components.Add(new DefaultIconsDrawOrderComponent(new System.Collections.Generic.List<int> {0}));
        }

        protected override void BuildSlotCenteringComponent()
        {
            // Uses the layout variant of the centering component.
            _components.Add(new SlotCenteringComponentLayout());
        }
    }
}
