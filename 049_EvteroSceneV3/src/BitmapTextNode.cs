/*
 * Adds a FontName property to a text node drawn with a TextLineRenderer and loads a BitmapGlyphMap
 * of that name through the injected content manager when the node initializes, by either the
 * synchronous or the asynchronous path. Deinitializing clears the renderer's glyph map.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Renderers;

namespace Evtero.Scene.V3;

public class BitmapTextNode : TextRendererNode
{
    public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

    protected static PropertyMap RegisterProperties(PropertyMap map)
    {
        // FontName is registered before chaining to the base, so this entry lands in the same map
        // as the inherited properties.
        map.Register<BitmapTextNode, string>(nameof(FontName), (o, v) => o.FontName = v, o => o.FontName);

        return TextRendererNode.RegisterProperties(map);
    }

    public readonly IContentManager ContentManager;

    public string FontName;

    public BitmapTextNode(Game game, IContentManager manager) : base(game, new TextLineRenderer())
    {
        ContentManager = manager;
    }

    public override PropertyMap GetPropertyMap()
    {
        return PropertyMap;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        // A null or empty FontName leaves the renderer's glyph map as it was.
        if (!string.IsNullOrEmpty(FontName))
        {
            TextRenderer.GlyphMap = ContentManager.Load<BitmapGlyphMap>(FontName);
        }
    }

    protected override async Task OnInitializeAsync()
    {
        if (!string.IsNullOrEmpty(FontName))
        {
            // The glyph map is loaded before the base async step runs, the reverse of the
            // synchronous order.
            TextRenderer.GlyphMap = await ContentManager.LoadAsync<BitmapGlyphMap>(FontName);
        }

        await base.OnInitializeAsync();
    }

    protected override void OnDeinitialize()
    {
        base.OnDeinitialize();
        TextRenderer.GlyphMap = null;
    }
}
