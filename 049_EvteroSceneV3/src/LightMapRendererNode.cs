/*
 * Wraps a TransformLightMapRenderer in a scene node. A static PropertyMap forwards named settings
 * such as sizes, ray counts, blur and colors straight to the renderer. A ComponentMap exposes the
 * renderer as this node's ITextureSource. Initialization runs on the loading thread environment.
 * After that, each Update copies the world transforms of two caller-assigned transform models into
 * the renderer and adds it to the game's render target pass, and leaving the update/render loop
 * removes it.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Threading;

namespace Evtero.Scene.V3
{
    public class LightMapRendererNode : AbstractNode
    {
        public static new readonly PropertyMap PropertyMap;

        /// <summary>
        /// Hides the base component map, so component lookups on this type also find the texture
        /// source registered below.
        /// </summary>
        public static new readonly ComponentMap ComponentMap;

        static LightMapRendererNode()
        {
            PropertyMap = RegisterProperties(new PropertyMap());
            ComponentMap = RegisterComponents(new ComponentMap());
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<LightMapRendererNode, Size>(
                    "Size",
                    (o, v) => o.LightMapRenderer.Size = v,
                    o => o.LightMapRenderer.Size
                );

            map.Register<LightMapRendererNode, Size>(
                    "LightMapRenderSize",
                    (o, v) => o.LightMapRenderer.LightMapRenderSize = v,
                    o => o.LightMapRenderer.LightMapRenderSize
                );

            map.Register<LightMapRendererNode, int>(
                    "RaysCount",
                    (o, v) => o.LightMapRenderer.RaysCount = v,
                    o => o.LightMapRenderer.RaysCount
                );

            map.Register<LightMapRendererNode, int>(
                    "RayDepth",
                    (o, v) => o.LightMapRenderer.RayDepth = v,
                    o => o.LightMapRenderer.RayDepth
                );

            map.Register<LightMapRendererNode, int>(
                    "BlurRadius",
                    (o, v) => o.LightMapRenderer.BlurRadius = v,
                    o => o.LightMapRenderer.BlurRadius
                );

            map.Register<LightMapRendererNode, float>(
                    "BlurMultiplier",
                    (o, v) => o.LightMapRenderer.BlurMultiplier = v,
                    o => o.LightMapRenderer.BlurMultiplier
                );

            map.Register<LightMapRendererNode, float>(
                    "Edge",
                    (o, v) => o.LightMapRenderer.Edge = v,
                    o => o.LightMapRenderer.Edge
                );

            // The public name differs from the renderer member: SpotSize sets SpotRenderSize.
            map.Register<LightMapRendererNode, Size>(
                "SpotSize",
                (o, v) => o.LightMapRenderer.SpotRenderSize = v,
                o => o.LightMapRenderer.SpotRenderSize
            );

            map.Register<LightMapRendererNode, ColorF>(
                    "DiffuseColor",
                    (o, v) => o.LightMapRenderer.DiffuseColor = v,
                    o => o.LightMapRenderer.DiffuseColor
                );

            map.Register<LightMapRendererNode, ColorF>(
                    "AmbientColor",
                    (o, v) => o.LightMapRenderer.AmbientColor = v,
                    o => o.LightMapRenderer.AmbientColor
                );

            // OcclusionSize sets OcclusionTextureSize. LightMapNode assigns the occlusion texture
            // itself.
            map.Register<LightMapRendererNode, Size>(
                    "OcclusionSize",
                    (o, v) => o.LightMapRenderer.OcclusionTextureSize = v,
                    o => o.LightMapRenderer.OcclusionTextureSize
                );

            return AbstractNode.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        public override ComponentMap GetComponentMap()
        {
            return ComponentMap;
        }

        protected static new ComponentMap RegisterComponents(ComponentMap map)
        {
            // A request for an ITextureSource from this node resolves to the renderer, so the
            // light map can be consumed as a texture.
            map.Register<LightMapRendererNode, ITextureSource>(o => o.LightMapRenderer);
            return AbstractNode.RegisterComponents(map);
        }

        public readonly TransformLightMapRenderer LightMapRenderer;

        /// <summary>
        /// Must be assigned before the first Update, which reads its WorldTransform without a null
        /// check. It supplies the renderer's LightTransform.
        /// </summary>
        public TransformModel LightTransform;

        /// <summary>
        /// Also read on every Update. Its world transform replaces the default set in the
        /// constructor.
        /// </summary>
        public TransformModel LightMapRenderTransform;

        public LightMapRendererNode(Game game) : base(game) 
        {
            LightMapRenderer = new TransformLightMapRenderer(RenderSupport);
            // Starting value only: the node's own world transform, kept until Update copies
            // LightMapRenderTransform over it.
            LightMapRenderer.LightMapRenderTransform = TransformModel.WorldTransform;
        }

        public override void SetInUpdateRenderLoop(bool inLoop)
        {
            base.SetInUpdateRenderLoop(inLoop);
            // Only leaving the loop touches the pass here. Entering it adds nothing, because
            // Update adds the renderer again each time.
            if (!inLoop)
            {
                Game.RenderTargetPass.Remove(LightMapRenderer);
            }
        }

        protected override async Task OnInitializeAsync()
        {
            // Renderer initialization runs after the switch to the platform's loading thread
            // environment, and the base initialization follows it.
            await SwitchContext.To(Game.Platform.LoadingThreadEnvironment, false);
            LightMapRenderer.Initialize();
            await base.OnInitializeAsync(); 
        }


        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            base.Update(time, transformModel, customModels);
            LightMapRenderer.LightTransform = LightTransform.WorldTransform;
            LightMapRenderer.LightMapRenderTransform = LightMapRenderTransform.WorldTransform;
            // Added on every Update, after the transforms are copied, so the pass sees this
            // update's transforms.
            Game.RenderTargetPass.Add(LightMapRenderer);
        }
    }
}
