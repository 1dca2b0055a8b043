/*
 * Customizes CommonComponentsBuilder for Slot50 with a three-row halves layout, a simple wild
 * activator, an action plan builder specialised with Slot50ExpandingWildActionPlanBuilder, and a
 * base scatter game component.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot50;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot50Builder : CommonComponentsBuilder
    {
        #region GraphicsSlotParamsFactory

        /// <summary>
        /// Builds GraphicsSlotParams
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Unlike the long-icon machines, no OffSet or icon lists are set here. The wild
            // enumerator gets 3, the same as SlotRows.
            return new DefaultGraphicsSlotParams
            {
                SlotRows = 3,
                SlotType = SlotType.Halves,
                WildEnumerator = new BaseWildEnumerator(3),
            };
        }

        #endregion

        /// <summary>
        /// Builds WildActivator
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
            //Used for know if wilds are positioned at a starting iteration of IconEnumerator
            _components.Add(new SimpleWildActivatorComponent(5));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // The generic argument selects the plan builder type; the wrapping component is the
            // stock base one.
            _components.Add(new BaseActionPlanBuilderComponent<Slot50ExpandingWildActionPlanBuilder>());
        }

        /// <summary>
        /// Builds ScatterGame component
        /// </summary>
        protected override void BuildScatterGameComponent()
        {
            // The scatter game is built with a ScatterType constructed from false and 5.
            _components.Add(new BaseScatterGameComponent(new ScatterType(false, 5)));
        }

    }
}
