/*
 * Loads glyph maps by name through a content manager and returns them. Every TtfGlyphMap it hands
 * out is also recorded so that Dispose can dispose each of them; other glyph map kinds are
 * returned without being tracked.
 */
using System;
using System.Collections.Generic;
using Evtero.Content;
using Evtero.Glyph;

namespace Evtero.Utils
{
	public class ContentManagerGlyphMapSource : IGlyphMapSource, IDisposable
	{
		public ContentManagerGlyphMapSource(IContentManager manager)
		{
			_manager = manager;
			_glyphMaps = new List<TtfGlyphMap>();
		}

		public AbstractGlyphMap GetGlyphMap(string name)
		{
			AbstractGlyphMap loader = _manager.Load<AbstractGlyphMap>(name);
			if(loader is TtfGlyphMap)
			{
				_glyphMaps.Add((TtfGlyphMap)loader);
			}
			return loader;
		}
		
		public void Dispose()
		{
			foreach(var gm in _glyphMaps)
			{
				gm.Dispose();
			}
		}

		private List<TtfGlyphMap> _glyphMaps;
		private readonly IContentManager _manager;
	}
}
