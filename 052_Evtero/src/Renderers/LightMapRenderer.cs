/*
 * Renders a 2D light map into this renderer's target in three passes per frame. A ray-cast mesh
 * samples OcclusionTexture through the Occlusion effect into an occlusion map of TotalRaysCount by
 * RayLength pixels. A scan-line mesh then reads that map with min blending into a distance map as
 * wide as the ray count. Last, a reverse ray-cast mesh reads the distance map through the LightMap
 * effect over the full Size. Initialize sizes all geometry and targets from RaysCount, RayDepth,
 * OcclusionTextureSize and Size, so these must be set before it; Center may be set before or
 * after.
 */
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Graphics.Primitives;
using Evtero.Graphics.RenderObjects;
using Evtero.Graphics.States;
using static Evtero.Graphics.Mesh;

namespace Evtero.Renderers
{
    public class LightMapRenderer : RenderTargetRenderer
    {
        private readonly Occlusion _occlusionEffect;
        private readonly LightMap _lightMapEffect;
        /// <summary>
        /// Alpha blend with both the color and alpha functions set to Min; it is used only in the
        /// distance-map pass.
        /// </summary>
        private readonly BlendState _blendState;

        /// <summary>
        /// The three graphics objects are built in Initialize from the same light geometry and stay
        /// null before it, which the Center setter checks.
        /// </summary>
        private RayCastGraphicsObject _rayCastRenderObject;
        private ScanLineGraphicsObject _scanLineRenderObject;
        private ReverseRayCastGraphicsObject _reverseRayCastRenderObject;

        /// <summary>
        /// Orthographic projections for the three passes; the occlusion and light-map ones match
        /// their targets' sizes in pixels.
        /// </summary>
        private ProjectionState _occlusionProjection;
        private ProjectionState _distanceProjection;
        private ProjectionState _lightMapProjection;
        private RenderTarget2D _distanceMap;
        private RenderTarget2D _occlusionMap;

        private Texture2D _occlusionTexture;

        /// <summary>
        /// These are read only by Initialize, so changes take effect after the next Initialize;
        /// OcclusionTextureSize is also overwritten whenever a non-null OcclusionTexture is
        /// assigned.
        /// </summary>
        public int RaysCount;
        public int RayDepth;
        public Size OcclusionTextureSize;

        public LightMapRenderer(RenderSupport renderSupport) : base(renderSupport)
        {
            var blendDesc = BlendDescription.AlphaBlend;
            // Min blending lets overlapping scan-line fragments keep the smallest value per pixel
            // rather than summing or overwriting: the nearest occluder of each ray.
            blendDesc.BlendFunction = BlendFunction.Min;
            blendDesc.BlendAlphaFunction = BlendFunction.Min;
            _blendState = RenderSupport.BlendStatesManager.GetResource(ref blendDesc);

            _occlusionEffect = new Occlusion(renderSupport);
            _lightMapEffect = new LightMap(renderSupport);
        }

        public float Edge
        {
            get => _occlusionEffect.Edge;
            set => _occlusionEffect.Edge = value;
        }

        public int BlurRadius
        {
            get => _lightMapEffect.BlurRadius;
            set => _lightMapEffect.BlurRadius = value;
        }

        public float BlurMultiplier
        {
            get => _lightMapEffect.BlurMultiplier;
            set => _lightMapEffect.BlurMultiplier = value;
        }

        public Vector2D SpotSize
        {
            get => _lightMapEffect.SpotSize;
            set => _lightMapEffect.SpotSize = value;
        }

        public ColorF DiffuseColor
        {
            get => _lightMapEffect.DiffuseColor;
            set => _lightMapEffect.DiffuseColor = value;
        }

        public ColorF AmbientColor
        {
            get => _lightMapEffect.AmbientColor;
            set => _lightMapEffect.AmbientColor = value;
        }

        public Vector2D Center
        {
            set
            {
                _occlusionEffect.Center = value;
                // The Occlusion effect and the ray-cast objects get the center as given, while the
                // LightMap effect gets it multiplied by Size, so the value is a fraction of the
                // target: (0.5, 0.5) on an 800 by 600 target gives (400, 300).
                _lightMapEffect.Center = new Vector2D(Size.Width * value.X, Size.Height * value.Y);
                // Only the ray-cast object is tested because Initialize creates it and the reverse
                // ray-cast object together; before that, Initialize applies the stored center
                // itself.
                if (_rayCastRenderObject != null)
                {
                    _rayCastRenderObject.SetCastCenter(value);
                    _reverseRayCastRenderObject.SetCastCenter(value);
                }
            }
        }

        public Texture2D DistanceMap => _distanceMap;
        public Texture2D OcclusionMap => _occlusionMap;

        public Texture2D OcclusionTexture
        {
            get => _occlusionTexture;
            set
            {
                _occlusionTexture = value;
                // Assigning null keeps the previous OcclusionTextureSize.
                if (_occlusionTexture != null)
                    OcclusionTextureSize = new Size(_occlusionTexture.Width, _occlusionTexture.Height);
            }
        }

        public override void Initialize()
        {
            // Geometry is computed once here; the three meshes and the occlusion and distance
            // targets all take their sizes from it.
            var geometry = new LightGeomerty(OcclusionTextureSize, Size, RaysCount, RayDepth);

            _occlusionProjection = new ProjectionState(ProjectionDescription.Orthogonal(
                0, 0, geometry.TotalRaysCount, geometry.RayLength));

            _occlusionMap = RenderSupport.GraphicsDevice.CreateRenderTarget<RenderTarget2D>(
                DepthStencilFormat, geometry.TotalRaysCount, geometry.RayLength);

            // The scan lines are one unit high, so each covers the whole height of the distance
            // map, which the light map samples at its middle.
            _distanceProjection = new ProjectionState(ProjectionDescription.Orthogonal(
                0, 0, geometry.TotalRaysCount, 1));

            _distanceMap = RenderSupport.GraphicsDevice.CreateRenderTarget<RenderTarget2D>(
                DepthStencilFormat, geometry.TotalRaysCount, 16);

            _lightMapProjection = new ProjectionState(ProjectionDescription.Orthogonal(
                0, 0, Size.Width, Size.Height));

            _rayCastRenderObject = new RayCastGraphicsObject(RenderSupport.GraphicsDevice, geometry);
            _scanLineRenderObject = new ScanLineGraphicsObject(RenderSupport.GraphicsDevice,
                new Size(geometry.TotalRaysCount, geometry.RayLength));
            _reverseRayCastRenderObject = new ReverseRayCastGraphicsObject(RenderSupport.GraphicsDevice, geometry);

            // Size is copied into the LightMap effect only here, and the stored center is pushed
            // into the new ray-cast objects because a Center set earlier reached only the effects.
            _lightMapEffect.Size = Size;
            _rayCastRenderObject.SetCastCenter(_occlusionEffect.Center);
            _reverseRayCastRenderObject.SetCastCenter(_occlusionEffect.Center);

            base.Initialize();
        }

        public override void Deinitialize()
        {
            // Disposes what Initialize created, so it is valid only after Initialize.
            _rayCastRenderObject.Dispose();
            _scanLineRenderObject.Dispose();
            _reverseRayCastRenderObject.Dispose();

            _distanceMap.Dispose();
            _occlusionMap.Dispose();
            
            base.Deinitialize();
        }

        protected override void DoRender(RenderContext renderContext)
        {
            //Push raycast to the occlusion map
            renderContext.DeviceContext.SetRenderTarget(_occlusionMap);
            renderContext.DeviceContext.Clear(ClearPlane.Color | ClearPlane.Depth | ClearPlane.Stencil,
                Color.Black, 0, 0);

            var batchStateManager = renderContext.BatchStateManager;
            batchStateManager.Begin();
            // Blending is off so each ray sample overwrites the cleared texel, and the Occlusion
            // effect, carrying Edge and Center, shades the ray-cast mesh.
            batchStateManager.PushStates(RenderSupport.BlendStatesManager.Disabled, null, RasterizerContext, null,
                _occlusionProjection, _occlusionEffect);

            var renderObject = _rayCastRenderObject.RenderObject;
            // The ray-cast mesh is drawn textured with OcclusionTexture, covering its full index
            // range in one call.
            batchStateManager.UseRenderObjectBuffer().Render(_occlusionTexture, renderObject, 0,
                _rayCastRenderObject.Mesh.IndicesCount);

            batchStateManager.End();

            //Push distance map
            renderContext.DeviceContext.SetRenderTarget(_distanceMap);
            // Clearing to white before min-blending lets the scan line results write into a known
            // starting value.
            renderContext.DeviceContext.Clear(ClearPlane.Color | ClearPlane.Depth | ClearPlane.Stencil,
                Color.White, 0, 0);
            
            batchStateManager.Begin();
            // Only the min blend state sets this pass apart from the others; no effect is given.
            batchStateManager.PushStates(_blendState, null, RasterizerContext, null,
                _distanceProjection, null);

            var distanceMapObjectBuffer = batchStateManager.UseRenderObjectBuffer();
            renderObject = _scanLineRenderObject.RenderObject;
            
            // The occlusion map written by the first pass is now bound as the source texture,
            // since the render target has moved to the distance map.
            distanceMapObjectBuffer.Render((Texture)_occlusionMap, renderObject, 0,
                _scanLineRenderObject.Mesh.IndicesCount);

            batchStateManager.End();

            //Push light map
            renderContext.DeviceContext.SetRenderTarget(RenderTarget);
            renderContext.DeviceContext.Clear(ClearPlane.Color | ClearPlane.Depth | ClearPlane.Stencil,
                Color.Black, 0, 0);
            
            batchStateManager.Begin();
            batchStateManager.PushStates(RenderSupport.BlendStatesManager.Disabled, null, RasterizerContext, null,
                _lightMapProjection, _lightMapEffect);

            var lightMapObjectBuffer = batchStateManager.UseRenderObjectBuffer();
            renderObject = _reverseRayCastRenderObject.RenderObject;
            
            // The distance map from the second pass is the texture sampled by the LightMap effect,
            // whose size, center, spot, blur and colors come from this renderer's properties.
            lightMapObjectBuffer.Render((Texture)_distanceMap, renderObject, 0,
                _reverseRayCastRenderObject.Mesh.IndicesCount);

            batchStateManager.End();

            // Setting null leaves none of this renderer's targets bound after it returns.
            renderContext.DeviceContext.SetRenderTarget(null);
        }
    }
}
