/*
 * Adapts CommonComponentsBuilder for Slot51. It uses a footer with multiplier, a three-row V3
 * scene, a scatter action plan builder and a Slot51 anticipators activator, and it leaves out the
 * wild activator. It also adds a free-spins-after-bonus component right after the base game logic
 * and a scale component given a fixed Vector2D.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot51;
using ContentSystem.Scenes;
using Evtero;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot51Builder : CommonComponentsBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithMultiplierComponent();
        }

        #region GraphicsSlotParamsFactory

        /// <summary>
        /// Builds GraphicsSlotParams
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams
            {
                SlotRows = 3,
                SceneVersion = SceneVersion.V3
            };
        }

        #endregion

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<ScatterActionPlanBuilder>());
        }

        /// <summary>
        /// Empty override, so this step adds no component for this machine.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            // Each reel's anticipation plays its frame and its video.
            _components.Add(new Slot51AnticipatorsActivatorComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            // Base game logic is added first, and FreeSpinsAfterBonusComponent is appended right
            // after it.
            base.BuildGameLogicComponent();
            _components.Add(new FreeSpinsAfterBonusComponent());
        }

        protected override void BuildScaleComponent()
        {
            // Only one Vector2D is passed, whereas Slot54 also passes a second vector.
            _components.Add(new ScaleComponent(new Vector2D(0, 40)));
        }
    }
}
