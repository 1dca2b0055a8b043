/*
 * Scene object that scales elapsed time by a time scale model. ProcessCustomModels combines the
 * incoming time scale model with this object's own model, then puts its own model into the array
 * it passes on. Update hands the base a GameTime whose elapsed time is multiplied by the model's
 * world time scale.
 */
using System;
using Evtero.Components;
using Evtero.Models;

namespace Evtero.Scene.V2
{
    public class TimeScaleModelSceneObject : SceneObject
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly TimeScaleModel TimeScaleModel;
        /// <summary>
        /// Private copy of the incoming models, so replacing the time scale slot does not change
        /// the caller's array.
        /// </summary>
        private readonly AbstractModel[] _customModels;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // The extra 1.0f argument goes to Register along with the accessors. A scale of 1
            // leaves elapsed time unchanged in Update.
            map.Register<TimeScaleModelSceneObject, float>("TimeScale",
                (o, v) => o.TimeScaleModel.TimeScale = v,
                o => o.TimeScaleModel.TimeScale,
                1.0f);

            return SceneObject.RegisterProperties(map);
        }

        public TimeScaleModelSceneObject(Game game)
            : base(game)
        {
            this.TimeScaleModel = new TimeScaleModel();
            this._customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
        }

        public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, AbstractModel[] customModels)
        {
            // Frame id and total time are kept as they are. Only the elapsed ticks are scaled, and
            // the cast truncates the result: for example, 160000 ticks at scale 0.5 become 80000.
            var fixedTime = new GameTime(time.FrameId, time.TotalTime, new TimeSpan((long) (time.ElapsedTime.Ticks * this.TimeScaleModel.WorldTimeScale)));
            base.Update(fixedTime, transformModel, colorModel, customModels);
        }

        protected override AbstractModel[] ProcessCustomModels(AbstractModel[] customModels)
        {
            ArrayExtension.CopyFrom(this._customModels, customModels);
            // When the incoming slot holds no time scale model, Identity is used as the parent for
            // the world calculation.
            this.TimeScaleModel.CalculateWorldParams((TimeScaleModel) (this._customModels[TimeScaleModel.IntType] ?? TimeScaleModel.Identity));

            // Must come after CalculateWorldParams, which still reads the incoming model from this
            // slot.
            this._customModels[TimeScaleModel.IntType] = this.TimeScaleModel;

            return base.ProcessCustomModels(this._customModels);
        }
    }
}
