/*
 * Drives a BlurTextureRenderer that holds all of this node's glow state. Every property setter
 * writes straight through to the renderer. The renderer is also exposed as an ITextureSource
 * component. It is initialized on the platform loading thread and added to the game's
 * render-target pass on every update. It is removed from that pass when the node leaves the
 * update/render loop.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Threading;

namespace Evtero.Scene.V3
{
    public class GlowNode : AbstractNode
    {
        public readonly BlurTextureRenderer Renderer;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // TargetSize defaults to default(Size). Premultiplied defaults to true and GlowColor
            // to white. The other values have no explicit default here.
            map.Register<GlowNode, Size>(
                "TargetSize", 
                (o, v) => { o.Renderer.Size = v; }, 
                o => o.Renderer.Size,
                default(Size));

            map.Register<GlowNode, bool>(
                "Premultiplied", 
                (o, v) => { o.Renderer.Premultiplied = v; },
                o => o.Renderer.Premultiplied,
                true);

            map.Register<GlowNode, float>(
                "GlowWidth", 
                (o, v) => { o.Renderer.BlurWidth = v; },
                o => o.Renderer.BlurWidth);

            map.Register<GlowNode, float>(
                "GlowHeight", 
                (o, v) => { o.Renderer.BlurHeight = v; },
                o => o.Renderer.BlurHeight);

            map.Register<GlowNode, Color>(
                "GlowColor", 
                (o, v) => { o.Renderer.Color = v; },
                o => o.Renderer.Color,
                Color.White);

            map.Register<GlowNode, float>(
                "AlphaMultiplier", 
                (o, v) => { o.Renderer.AlphaMultiplier = v; },
                o => o.Renderer.AlphaMultiplier);

            // Mode is stored as an int and cast to and from RenderTargetRendererMode with no range
            // check, so any int is accepted.
            map.Register<GlowNode, int>(
                "Mode",
                (o, v) => { o.Renderer.Mode = (RenderTargetRendererMode)v; },
                o => (int)o.Renderer.Mode);

            return AbstractNode.RegisterProperties(map);
        }

        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public static readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());

        public override ComponentMap GetComponentMap()
        {
            return ComponentMap;
        }

        protected static new ComponentMap RegisterComponents(ComponentMap map)
        {
            // Lets lookups by ITextureSource on this node return its renderer.
            map.Register<GlowNode, ITextureSource>(o => o.Renderer);

            return AbstractNode.RegisterComponents(map);
        }

        public GlowNode(Game game)
            : base(game)
        {
            Renderer = new BlurTextureRenderer(RenderSupport);
            Renderer.Function = TextureFunction.Reference;
        }

        public override void SetInUpdateRenderLoop(bool inLoop)
        {
            base.SetInUpdateRenderLoop(inLoop);

            // Only leaving the loop removes the renderer here. Re-entering relies on Update to add
            // it back.
            if (!inLoop)
            {
                Game.RenderTargetPass.Remove(Renderer);
            }
        }
        
        protected override async Task OnInitializeAsync()
        {
            // The rest of this method, including Renderer.Initialize and the base initialization,
            // continues in the loading thread environment.
            await SwitchContext.To(Game.Platform.LoadingThreadEnvironment, false);

            Renderer.Initialize();

            await base.OnInitializeAsync();
        }

        public override void Update(GameTime time, TransformModel transform, AbstractModel[] customModels)
        {
            base.Update(time, transform, customModels);

            // Runs after the base update on every frame, so the renderer is queued for the
            // render-target pass for as long as the node keeps updating.
            Game.RenderTargetPass.Add(Renderer);
        }
    }
}
