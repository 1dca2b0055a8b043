/*
 * Text renderer that draws a line in several layers, each using its own bitmap glyph map.
 * FontNames holds one content name per layer. OnInitialize loads the glyph map for each non-empty
 * name into the matching layer of the LayeredTextLineRenderer, and OnDeinitialize clears every
 * layer.
 */
using System;
using Evtero.Components;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

using Evtero.Text;

namespace Evtero.Scene.V2
{
    public class LayeredBitmap2TextSceneObject : TextRendererSceneObject
    {
        #region Static component stuff
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // FontName1 and FontName2 address slots 0 and 1, so these properties need FontNames to
            // have at least two entries.
            map.Register<LayeredBitmap2TextSceneObject, string>("FontName1", (o, v) => o.FontNames[0] = v, (o) => o.FontNames[0]);
            map.Register<LayeredBitmap2TextSceneObject, string>("FontName2", (o, v) => o.FontNames[1] = v, (o) => o.FontNames[1]);
            return TextRendererSceneObject.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        #endregion

        public readonly IContentManager ContentManager;
        public readonly string[] FontNames;

        /// <summary>
        /// layersCount sets both the renderer's layer count and the length of FontNames, so the
        /// indexes match.
        /// </summary>
        public LayeredBitmap2TextSceneObject(Game game, IContentManager manager, int layersCount = 2) : base(game, new LayeredTextLineRenderer(layersCount))
        {
            FontNames = new string[layersCount];
            ContentManager = manager;
        }

        public LayeredTextLineRenderer LayeredTextLineRenderer
        {
            // The cast holds because the constructor always passes a LayeredTextLineRenderer to
            // the base class.
            get { return (LayeredTextLineRenderer) TextLineRenderer; }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name skips its layer, and that layer keeps whatever glyph map it
            // already had.
            for (int i = 0; i < FontNames.Length; ++i)
                if (!String.IsNullOrEmpty(FontNames[i]))
                    LayeredTextLineRenderer[i] = ContentManager.Load<BitmapGlyphMap>(FontNames[i]);
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();

            // Clears every layer, including any that were skipped on load.
            for (int i = 0; i < FontNames.Length; ++i)
                LayeredTextLineRenderer[i] = null;
        }
    }
}
