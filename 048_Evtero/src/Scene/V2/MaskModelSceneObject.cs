/*
 * Scene object that puts its own MaskModel into the custom-model array that is passed down the
 * scene graph. Properties edit the mask's transform, source position, enable flag and nearest
 * flag. Initialization and changes to the active state mark the mask as invalidated.
 * ProcessCustomModels computes the mask's world parameters from this object's transform, copies
 * the incoming models, and places the mask in the mask's type slot.
 */
using Evtero.Components;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Scene.V2;

namespace Evtero.Scene.V2
{
    public class MaskModelSceneObject : SceneObject
    {
        #region Static component stuff
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MaskModelSceneObject, float>("MaskAngle", (o, v) => o.MaskModel.Angle = v, (o) => o.MaskModel.Angle);
            map.Register<MaskModelSceneObject, Vector2D>("MaskOrigin", (o, v) => o.MaskModel.Origin = v, (o) => o.MaskModel.Origin);
            // The getter reads the lowercase position field, while the setter uses the Position
            // property.
            map.Register<MaskModelSceneObject, Vector2D>("MaskPosition", (o, v) => o.MaskModel.Position = v, (o) => o.MaskModel.position);
            map.Register<MaskModelSceneObject, Vector2D>("MaskSkew", (o, v) => o.MaskModel.Skew = v, (o) => o.MaskModel.skew);
            map.Register<MaskModelSceneObject, Vector2D>("MaskScale", (o, v) => o.MaskModel.Scale = v, (o) => o.MaskModel.scale, Vector2D.One);
            // Only X and Y of the frame are kept. The getter returns a rectangle with zero width
            // and zero height.
            map.Register<MaskModelSceneObject, Rectangle>("MaskSourceFrame", (o, v) => o.MaskModel.SourcePosition = new Vector2D(v.X, v.Y), (o) => new Rectangle((int)o.MaskModel.SourcePosition.X, (int)o.MaskModel.SourcePosition.Y, 0, 0));
            map.Register<MaskModelSceneObject, bool>("MaskEnable", (o, v) => o.MaskModel.Enable = v, (o) => o.MaskModel.Enable);
            map.Register<MaskModelSceneObject, bool>("MaskNearest", (o, v) => o.MaskModel.Nearest = v, (o) => o.MaskModel.Nearest);
            return SceneObject.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        #endregion

        /// <summary>
        /// Buffer sized to the registered model count and reused on every call.
        /// </summary>
        private readonly AbstractModel[] _customModels;

        public readonly MaskModel MaskModel;

        public MaskModelSceneObject(Game game) : base(game)
        {
            _customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
            MaskModel = new MaskModel();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Forces the mask to recompute once initialization is done.
            MaskModel.Flags |= BaseModelFlags.Invalidated;
        }

        protected override void OnActiveChanged()
        {
            // Flagged before the base handler runs, so the mask is already invalidated when that
            // handler reacts.
            MaskModel.Flags |= BaseModelFlags.Invalidated;

            base.OnActiveChanged();
        }

        protected override AbstractModel[] ProcessCustomModels(AbstractModel[] customModels)
        {
            // World parameters are derived from this object's current transform before the mask is
            // handed on.
            MaskModel.CalculateWorldParams(TransformModel);

            ArrayExtension.CopyFrom(_customModels, customModels);
            // Replaces the inherited model of the same type, so children see this mask rather than
            // one from an ancestor.
            _customModels[MaskModel.IntType] = MaskModel;

            // Returns the same array instance every time, and the next call overwrites its
            // contents.
            return _customModels;
        }
    }
}
