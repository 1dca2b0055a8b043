/*
 * Shared helpers and configuration for a four-engine layout. Engines 0 to 2 are single-row 3x1
 * strips, and engine 3 (ANIM_ENGINE_INDEX) is a 3x3 engine covering the whole view.
 * CreateActicipationAllEnginesSeriesAction builds the slot-stop sequence used by every animation
 * component. CheeseBurgerIconsPositionComponent copies each strip icon's position into the
 * matching cell of the anim engine, so the anim engine's icons line up with the strips.
 * CheeseBurgerSlotParams declares the four engines and maps them into the 3x3 view.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using Evtero.Scene.V2;
using Evtero.Entities;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot107
{
    public class CheeseBurgerHelper
    {
        /// <summary>
        /// One anticipation parameter is created from the largest AnticipationIcons length across
        /// all configs and shared by every per-engine action. For lengths 2, 3, 1 and 0 it is built
        /// with 3. An empty gameConfigs makes LINQ Max throw InvalidOperationException. Inactive
        /// engines are skipped, but the original index i is still passed, so callers can use it for
        /// SubViewReels and configs.
        /// </summary>
        internal static AbstractIntervalAction CreateActicipationAllEnginesSeriesAction(IReadOnlyList<ReelEngine> engines, ReadOnlyCollection<IGameConfig> gameConfigs, 
            System.Func<int, CheeseBurgerAnticipationParameter, AbstractIntervalAction> singleEngineFunc)
        {
            var anticipationParameter = new CheeseBurgerAnticipationParameter(gameConfigs.Select(gameConfig => gameConfig.AnticipationConfig.AnticipationIcons.Length).Max());
            var actions = new List<AbstractIntervalAction>();
            for (var i = 0; i < engines.Count; i++)
            {
                if (!engines[i].Active) continue;
                actions.Add(singleEngineFunc.Invoke(i, anticipationParameter));
            }
            // When no engine is active, a zero-length EmptyIntervalAction is returned instead of
            // an empty series.
            if (actions.Count <= 0)
                return new EmptyIntervalAction(0);

            // The per-engine stop actions run one after another in engine index order.
            return new SeriesAction(actions);
        }

        /// <summary>
        /// Index 3 is the fourth entry in CheeseBurgerSlotParams, the 3x3 engine.
        /// </summary>
        public const int ANIM_ENGINE_INDEX = 3;
        public const int REGULAR_SOUNDS_COUNT = 8;
    }

    class CheeseBurgerIconsPositionComponent : SlotComponent
    {
        /// <summary>
        /// Icons of engine 1 are positioned relative to the render target and the first texture
        /// object rather than to their own holder.
        /// </summary>
        private const int RENDER_TARGET_ICONS_ENGINE = 1;

        public override void Initialize()
        {
            Index posIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            var enviroment = ((MultiEngineMachineEnvironment) MachineEnvironment);
            var animReelEngine = enviroment.MultiReelEngines.ReelEngines[CheeseBurgerHelper.ANIM_ENGINE_INDEX];
            // Position of the anim engine's icon holder; every computed position is made relative
            // to it.
            var holderPosition = MachineEnvironment.SlotScene.BfSearch<SceneObject>(string.Format(enviroment.MultiSlotParams.Params[CheeseBurgerHelper.ANIM_ENGINE_INDEX].ResourceConvention.IconsHolderName, 
                CheeseBurgerHelper.ANIM_ENGINE_INDEX)).TransformModel.Position;
            var rtSource = MachineEnvironment.SlotScene.BfSearch<RenderTargetSceneObject>("rtSource");
            var rect = rtSource.Renderer.CoordinateSystem;
            var renderTargetHolderPosition = new Vector2D(rect.X, rect.Y);
            // The first TextureSceneObject found in the slot scene serves as the origin for engine
            // 1's icons.
            var freeSpinsIconPosition = MachineEnvironment.SlotScene.FindByType<TextureSceneObject>().First().TransformModel.Position;

            // Only the three strip engines are walked. Column i of engine e maps to the anim
            // entity at column i and row e; for example, engine 2 column 1 maps to anim entity (1,
            // 2).
            for (var engineIndex = 0; engineIndex < 3; engineIndex++)
            {
                var slotParams =  enviroment.MultiSlotParams.Params[engineIndex];
                var convention = slotParams.ResourceConvention;
                var engine = enviroment.MultiReelEngines.ReelEngines[engineIndex];

                var sceneObject = MachineEnvironment.SlotScene.BfSearch<SceneObject>(string.Format(convention.IconsHolderName, engineIndex));
                for (var i = 0; i < slotParams.SlotColumns; i++)
                {
                    // Row 0 is read because each strip engine has a single row.
                    var engineEntity = engine.GetStopedEntity(i, 0);
                    var animEntity = animReelEngine.GetStopedEntity(i, engineIndex);

                    // A column is skipped when either the strip entity or the anim entity is
                    // missing.
                    if (engineEntity == null)
                        continue;

                    if (animEntity == null)
                        continue;

                    var position = engineEntity.Get<Vector2D>(posIndex);
                    // For engines 0 and 2 the position is that engine's holder position minus the
                    // anim holder position plus the icon position. With the engine holder at
                    // (100,50), the anim holder at (100,0) and the icon at (20,0), the result is
                    // (20,50). Engine 1 uses the texture position minus the render-target origin
                    // instead of its holder.
                    Vector2D animReelPosition = (engineIndex == RENDER_TARGET_ICONS_ENGINE) 
                        ? freeSpinsIconPosition - renderTargetHolderPosition - holderPosition + position 
                        : sceneObject.TransformModel.Position - holderPosition + position;

                    animEntity.Set(posIndex, animReelPosition);
                }
            }
        }
    }

    class CheeseBurgerSlotParams : MultiEngineWithAnimEngineSlotParams
    {
        public CheeseBurgerSlotParams() : base(3, -1, -1)
        {
            // This footer type is set for every instance at construction.
            FooterType = FooterType.WinUpdatable;
        }

        public override IResourceNameConvention CreateResourceConvention()
        {
            return new SeparatedResourceWithOldPaytableNameConvention();
        }

        protected override void DefineSlotParams()
        {
            // The order matters: indexes 0 to 2 are the 3x1 strips and index 3 is the 3x3 anim
            // engine that ANIM_ENGINE_INDEX refers to.
            Params.Add(new DefaultGraphicsSlotParams { SlotColumns = 3, SlotRows = 1, ResourceConvention = new MultiEngineResourceNameConvention() });
            Params.Add(new DefaultGraphicsSlotParams { SlotColumns = 3, SlotRows = 1, ResourceConvention = new MultiEngineResourceNameConvention() });
            Params.Add(new DefaultGraphicsSlotParams { SlotColumns = 3, SlotRows = 1, ResourceConvention = new MultiEngineResourceNameConvention() });
            Params.Add(new DefaultGraphicsSlotParams { SlotColumns = 3, SlotRows = 3, ResourceConvention = new MultiEngineResourceNameConvention() });
        }

        protected override void DefineMapReels()
        {
            // The rectangles place the three strips as rows 0, 1 and 2 of the 3x3 view, and the
            // last mapping covers the whole view. Only that last mapping has a WinLinesMapping.
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 3, 1), ViewReelsSize));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 1, 3, 1), ViewReelsSize));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 2, 3, 1), ViewReelsSize));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 3, 3), ViewReelsSize, new WinLinesMapping(0, 40)));
        }

        protected override Size ViewReelsSize
        {
            // All engine mappings are sized against this 3x3 view.
            get { return new Size(3, 3); }
        }
    }
}
