/*
 * Scene object that injects its own VertexColorModel into the custom model array passed down to
 * it, and exposes the model's texture function as the int property TextureFunction.
 */
using Evtero.Components;
using Evtero.Models;

namespace Evtero.Scene.V2
{
    public class VertexColorModelSceneObject : SceneObject
    {
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        private readonly AbstractModel[] _customModels;

        public readonly VertexColorModel VertexColorModel;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<VertexColorModelSceneObject, int>("TextureFunction",
                (o, v) => o.VertexColorModel.TextureFunction = (Graphics.TextureFunction) v,
                o => (int) o.VertexColorModel.TextureFunction, 1);
            return SceneObject.RegisterProperties(map);
        }

        public VertexColorModelSceneObject(Game game)
            : base(game)
        {
            VertexColorModel = new VertexColorModel();
            // Sized to the registered model count, so a model's IntType indexes its slot.
            _customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
        }

        protected override AbstractModel[] ProcessCustomModels(AbstractModel[] customModels)
        {
            // Incoming models are copied into this object's reusable array, then only the vertex
            // color slot is replaced with this object's model, and that same array is returned on
            // every call.
            ArrayExtension.CopyFrom(_customModels, customModels);
            _customModels[VertexColorModel.IntType] = VertexColorModel;

            return _customModels;
        }
    }
}
