/*
 * Mesh object whose frames are loaded as content by MeshName during initialization, adding a
 * MeshName property to the generic mesh properties.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Scene.V2;

namespace Evtero.Scene.V2
{
    public class MeshSceneObject : MeshRendererSceneObject
    {
        #region Static component stuff
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        /// <summary>
        /// Calls the generic base registration directly, after adding MeshName.
        /// </summary>
        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MeshSceneObject, string>("MeshName", (o, v) => o.MeshName = v, (o) => o.MeshName);
            return BaseMeshRendererSceneObject<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureMeshRenderer>.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        #endregion

        public readonly IContentManager ContentManager;
        /// <summary>
        /// Only read in OnInitialize, so a change takes effect the next time the object
        /// initializes.
        /// </summary>
        public string MeshName;

        public MeshSceneObject(Game game, IContentManager manager) : base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name leaves the interpolator's current Mesh in place. Unlike the
            // other content-loading objects, this one has no deinitialize step that clears the
            // mesh.
            if (!string.IsNullOrEmpty(MeshName))
                MeshRenderer.MeshInterpolator.Mesh = ContentManager.Load<MeshFrames<ushort, VertexPosition2DTexture>>(MeshName);
        }
    }
}
