/*
 * Gives a layered text node a FontName property and loads the BitmapGlyphMap of that name into
 * TextRenderer through the content manager when the node initializes, synchronously or
 * asynchronously. Deinitializing sets the glyph map back to null.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Glyph;

namespace Evtero.Scene.V3;

public class BitmapTextNode2 : LayeredTextRendererNode
{
    public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

    protected static PropertyMap RegisterProperties(PropertyMap map)
    {
        map.Register<BitmapTextNode2, string>(nameof(FontName), (o, v) => o.FontName = v, o => o.FontName);

        return LayeredTextRendererNode.RegisterProperties(map);
    }

    public readonly IContentManager ContentManager;

    public string FontName;

    public BitmapTextNode2(Game game, IContentManager contentManager) : base(game)
    {
        ContentManager = contentManager;
    }

    public override PropertyMap GetPropertyMap()
    {
        return PropertyMap;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        // The font is assigned only after the base's own OnInitialize has finished. A null or
        // empty name skips loading.
        if (!string.IsNullOrEmpty(FontName))
        {
            TextRenderer.GlyphMap = ContentManager.Load<BitmapGlyphMap>(FontName);
        }
    }

    protected override async Task OnInitializeAsync()
    {
        if (!string.IsNullOrEmpty(FontName))
        {
            // Here the load is awaited before the base async initialization, the opposite of the
            // synchronous order.
            TextRenderer.GlyphMap = await ContentManager.LoadAsync<BitmapGlyphMap>(FontName);
        }

        await base.OnInitializeAsync();
    }

    protected override void OnDeinitialize()
    {
        base.OnDeinitialize();
        // Because the map is cleared, a later Initialize loads the font again from FontName.
        TextRenderer.GlyphMap = null;
    }
}
