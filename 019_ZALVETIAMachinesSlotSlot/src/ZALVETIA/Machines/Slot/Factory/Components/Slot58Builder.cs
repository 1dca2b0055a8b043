/*
 * Configures Slot58 on CommonGameStateMachineBuilder. It sets up a Phoenix action plan builder, a
 * four-row halves layout whose wild icons are a subset of its long icons, a line count component,
 * a V3 start animation, and substitute and Phoenix wild activators. The Phoenix activator reads
 * its columns and wild icons from GetSlotParameters, so changes to those params reach it too. The
 * experience step keeps the base components and appends hiding of long statics.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.StartSlot;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot58;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot58Builder : CommonGameStateMachineBuilder
    {
        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<PhoenixActionPlanBuilder>());
        }

        #region GraphicsSlotParamsFactory

        /// <summary>
        /// Builds GraphicsSlotParams
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // All five wild entries (13 to 17) are in LongIcons, and every entry and the wild
            // enumerator use 4. SlotColumns is not set here, so it keeps the type's default.
            return new LongIconsSlotParams
            {
                SlotType = SlotType.Halves,
                SlotRows = 4,
                OffSet = 4,
                WildEnumerator = new BaseWildEnumerator(4),
                LongIcons = new System.Collections.Generic.List<IconDescr>
                {
                    new IconDescr(3, 4),
                    new IconDescr(4, 4),
                    new IconDescr(5, 4),
                    new IconDescr(6, 4),
                    new IconDescr(13, 4),
                    new IconDescr(14, 4),
                    new IconDescr(15, 4),
                    new IconDescr(16, 4),
                    new IconDescr(17, 4),
                },
                WildIcons = new System.Collections.Generic.List<IconDescr>
                {
                    new IconDescr(13, 4),
                    new IconDescr(14, 4),
                    new IconDescr(15, 4),
                    new IconDescr(16, 4),
                    new IconDescr(17, 4),
                },
                SceneVersion = SceneVersion.V3
            };
        }

        #endregion

        #region Add Base Components

        protected override void BuildLineCountComponent()
        {
            _components.Add(new LineCountComponent(true));
        }


        protected override void BuildWildActivatorComponent()
        {
            // The substitute wild component, built with 2, is added ahead of the Phoenix
            // activator.
            _components.Add(new GameStateMachineSubstituteWildComponent(2));
            // GetSlotParameters is called twice, building two separate parameter objects; the
            // activator takes SlotColumns from one and WildIcons from the other.
            _components.Add(new PhoenixWildActivatorComponent(GetSlotParameters().SlotColumns, GetSlotParameters().WildIcons));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationV3Component());
        }
        #endregion

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Base experience and event sender components come first, then
            // HideLongStaticsComponent is appended.
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new HideLongStaticsComponent());
        }

    }
}
