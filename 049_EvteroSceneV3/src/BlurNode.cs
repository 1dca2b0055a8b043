/*
 * Wraps a BlurTextureRenderer in a scene node. Its target size, premultiplication, blur width and
 * height, and mode are exposed as named properties, and the renderer itself is the node's
 * ITextureSource component. Each Update adds the renderer to the game's render-target pass, and
 * leaving the update/render loop removes it. The renderer's own Initialize is called from
 * OnInitializeAsync after switching to the platform's loading thread environment.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Threading;
using Evtero.Utils;

namespace Evtero.Scene.V3;

public class BlurNode : AbstractNode
{
    public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
    public static readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());

    protected static PropertyMap RegisterProperties(PropertyMap map)
    {
        map.Register<BlurNode, Size>("TargetSize",
            (o, v) => o.Renderer.Size = v,
            o => o.Renderer.Size);

        map.Register<BlurNode, bool>("Premultiplied", (o, v) => o.Renderer.Premultiplied = v, o => o.Renderer.Premultiplied,
            true);

        map.Register<BlurNode, float>("BlurWidth",
            (o, v) => o.Renderer.BlurWidth = v,
            o => o.Renderer.BlurWidth);

        map.Register<BlurNode, float>("BlurHeight",
            (o, v) => o.Renderer.BlurHeight = v,
            o => o.Renderer.BlurHeight);

        // Mode is stored as RenderTargetRendererMode but exchanged as int, so both accessors cast.
        // An int with no matching enum member still passes the cast unchanged.
        map.Register<BlurNode, int>("Mode",
            (o, v) => o.Renderer.Mode = (RenderTargetRendererMode) v,
            o => (int) o.Renderer.Mode);

        return AbstractNode.RegisterProperties(map);
    }

    protected static ComponentMap RegisterComponents(ComponentMap map)
    {
        // Resolving ITextureSource on this node yields the renderer object, not the node.
        map.Register<BlurNode, ITextureSource>(o => o.Renderer);

        return AbstractNode.RegisterComponents(map);
    }

    public readonly BlurTextureRenderer Renderer;

    public BlurNode(Game game) : base(game)
    {
        Renderer = new BlurTextureRenderer(RenderSupport);
    }

    public override void SetInUpdateRenderLoop(bool inLoop)
    {
        base.SetInUpdateRenderLoop(inLoop);

        // Removal happens only on leaving the loop. While in the loop, Update calls Add again on
        // every call.
        if (!inLoop)
        {
            Game.RenderTargetPass.Remove(Renderer);
        }
    }

    protected override async Task OnInitializeAsync()
    {
        // Renderer.Initialize below runs after this switch, so it executes in the loading thread
        // environment rather than the caller's context.
        await SwitchContext.To(Game.Platform.LoadingThreadEnvironment, false);
        Renderer.Initialize();

        await base.OnInitializeAsync();
    }

    public override PropertyMap GetPropertyMap()
    {
        return PropertyMap;
    }

    public override ComponentMap GetComponentMap()
    {
        return ComponentMap;
    }

    public override void Update(GameTime time, TransformModel transform, AbstractModel[] customModels)
    {
        base.Update(time, transform, customModels);
        Game.RenderTargetPass.Add(Renderer);
    }
}
