/*
 * A three-layer form of the layered bitmap text object that adds a FontName3 property for the
 * third layer.
 */
using Evtero.Components;
using Evtero.Content;

namespace Evtero.Scene.V2
{
    public class LayeredBitmap3TextSceneObject : LayeredBitmap2TextSceneObject
    {
        #region Static component stuff
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Slot 2 exists because the constructor passes 3 layers. Chaining to the two-layer
            // registration also brings in FontName1 and FontName2.
            map.Register<LayeredBitmap3TextSceneObject, string>("FontName3", (o, v) => o.FontNames[2] = v, (o) => o.FontNames[2]);
            return LayeredBitmap2TextSceneObject.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        #endregion

        public LayeredBitmap3TextSceneObject(Game game, IContentManager manager) : base(game, manager, 3)
        {
        }
    }
}
