/*
 * Renders text through a LayeredTextLineRenderer with one slot per layer, each filled with a
 * bitmap glyph map loaded by name. FontNames holds one name per layer and is filled through the
 * FontNameN properties. Initialization loads each non-empty name into the matching renderer slot,
 * and deinitialization clears every slot. LayeredBitmap3TextNode adds a third layer and its
 * property on top of the two-layer registrations.
 */
using System;
using System.Threading.Tasks;

using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Glyph;

using Evtero.Components;

namespace Evtero.Scene.V3
{
    public class LayeredBitmap2TextNode : TextRendererNode
    {
        public readonly IContentManager ContentManager;

        /// <summary>
        /// Its length equals layersCount and is fixed at construction. The FontName1 and FontName2
        /// properties index slots 0 and 1, so a layersCount below 2 makes those accessors throw.
        /// </summary>
        public readonly string[] FontNames;
        
        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<LayeredBitmap2TextNode, string>(
                "FontName1",
                (o, v) => { o.FontNames[0] = v; },
                o => o.FontNames[0]);

            map.Register<LayeredBitmap2TextNode, string>(
                "FontName2",
                (o, v) => { o.FontNames[1] = v; },
                o => o.FontNames[1]);

            return TextRendererNode.RegisterProperties(map);
        }
        
        public LayeredBitmap2TextNode(Game game, IContentManager manager, int layersCount = 2)
            : base(game, new LayeredTextLineRenderer(layersCount))
        {
            FontNames = new string[layersCount];
            ContentManager = manager;
        }

        public LayeredTextLineRenderer LayeredTextLineRenderer
        {
            // Recovers the concrete renderer that the constructor handed to the base as
            // TextRenderer.
            get { return (LayeredTextLineRenderer)(object)TextRenderer; }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name leaves its slot as it was. For example, FontNames {"a", null}
            // loads a glyph map into layer 0 only.
            for (int i = 0; i < FontNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(FontNames[i]))
                {
                    LayeredTextLineRenderer[i] =
                        ContentManager.Load<BitmapGlyphMap>(FontNames[i]);
                }
            }
        }

        protected override async Task OnInitializeAsync()
        {
            for (int i = 0; i < FontNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(FontNames[i]))
                {
                    LayeredTextLineRenderer[i] =
                        await ContentManager.LoadAsync<BitmapGlyphMap>(FontNames[i]);
                }
            }

            await base.OnInitializeAsync();
        }
        
        /// <summary>
        /// Clears every slot, including ones that were never loaded, so the renderer no longer
        /// references any glyph map.
        /// </summary>
        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            
            for (int i = 0; i < FontNames.Length; i++)
            {
                LayeredTextLineRenderer[i] = null;
            }
        }

        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
    }

    /// <summary>
    /// The three-layer variant passes 3 as layersCount so that FontNames[2] exists for the
    /// FontName3 property.
    /// </summary>
    public class LayeredBitmap3TextNode : LayeredBitmap2TextNode
    {
        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<LayeredBitmap3TextNode, string>(
                "FontName3",
                (o, v) => { o.FontNames[2] = v; },
                o => o.FontNames[2]);

            // Chains to the two-layer registrations, so FontName1 and FontName2 are present in
            // this map as well.
            return LayeredBitmap2TextNode.RegisterProperties(map);
        }

        public LayeredBitmap3TextNode(Game game, IContentManager manager)
            : base(game, manager, 3)
        {
        }

        /// <summary>
        /// Hides the base map so that GetPropertyMap returns the map that includes FontName3.
        /// </summary>
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
    }
}
