/*
 * Wraps its children in a time-scale layer that changes the elapsed time they see. On each Update
 * and CalculateModels pass, it resolves this node's TimeScaleModel against the one inherited from
 * above. It then places its own model into the shared custom-model slot and passes that array on
 * to ContainerNode. Update also scales the frame's elapsed ticks by the resolved WorldTimeScale
 * before children receive them.
 */
using Evtero.Components;
using Evtero.Models;

namespace Evtero.Scene.V3
{
    public class TimeScaleModelNode : ContainerNode
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        /// <summary>
        /// Per-node array sized to the registered model count. Writing the time-scale slot here
        /// leaves the caller's customModels array untouched.
        /// </summary>
        private readonly AbstractModel[] _customModels;

        public readonly TimeScaleModel TimeScaleModel;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Exposed as "TimeScale" with a default of 1.
            map.Register<TimeScaleModelNode, float>("TimeScale", (o, v) => o.TimeScaleModel.TimeScale = v, o => o.TimeScaleModel.TimeScale, 1f);
            return AbstractNode.RegisterProperties(map);
        }

        public TimeScaleModelNode(Game game, int capacity = 0) : base(game, capacity)
        {
            TimeScaleModel = new TimeScaleModel();
            _customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            _customModels.CopyFrom(customModels);
            // Resolves against the ancestor's model in this slot. Uses Identity when no ancestor
            // has filled it.
            TimeScaleModel.CalculateWorldParams((TimeScaleModel) _customModels[TimeScaleModel.IntType] ?? TimeScaleModel.Identity);
            _customModels[TimeScaleModel.IntType] = TimeScaleModel;
            // Example: 160000 elapsed ticks with WorldTimeScale 0.5 gives 80000 ticks. The cast to
            // long truncates any fraction. FrameId and TotalTime pass through unscaled.
            base.Update(new GameTime(time.FrameId, time.TotalTime, new System.TimeSpan((long) (time.ElapsedTime.Ticks * TimeScaleModel.WorldTimeScale))), transformModel, _customModels);
        }

        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            _customModels.CopyFrom(customModels);
            TimeScaleModel.CalculateWorldParams((TimeScaleModel) _customModels[TimeScaleModel.IntType] ?? TimeScaleModel.Identity);
            _customModels[TimeScaleModel.IntType] = TimeScaleModel;
            base.CalculateModels(transformModel, _customModels);
        }
    }
}
