using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evtero.Graphics;
using Evtero.Platform;
using Evtero.TtfFont;
using Evtero.Utils;

namespace Evtero.Glyph
{
	/// <summary> Plain glyphs, or glyphs with an outline stroke. </summary>
	public enum TtfMode
	{
		Normal = 0,
		Stroke = 1,
	}

	/// <summary>
	/// How a TrueType glyph map renders: font size, mode and stroke of the main layer, and of each
	/// outline sub-layer. Any change raises Changed, and the map renders its glyphs again.
	/// </summary>
	public class TtfGlyphMapContext
	{
		private int _size = FreeTypeFont.DefaultFontSize;
		private TtfMode _mode;
		private StrokeType _strokeType = StrokeType.OutLine;
		private float _strokeRadius = 1.0f;
		private int _subLayersCount;
		private readonly TtfMode[] _subLayerModes = new TtfMode[AbstractGlyphMap.MaxSubLayersCounts];
		private readonly StrokeType[] _subLayerStrokeTypes = new StrokeType[AbstractGlyphMap.MaxSubLayersCounts];
		private readonly float[] _subLayerStrokeRadii = new float[AbstractGlyphMap.MaxSubLayersCounts];

		public event Action Changed;

		public int Size { get => _size; set => Set(ref _size, value); }

		public TtfMode Mode { get => _mode; set => Set(ref _mode, value); }

		public StrokeType StrokeType { get => _strokeType; set => Set(ref _strokeType, value); }

		public float StrokeRadius { get => _strokeRadius; set => Set(ref _strokeRadius, value); }

		/// <summary> Outline layers drawn under the glyphs, at most AbstractGlyphMap.MaxSubLayersCounts. </summary>
		public int SubLayersCount
		{
			get => _subLayersCount;
			set => Set(ref _subLayersCount, Math.Max(0, Math.Min(value, AbstractGlyphMap.MaxSubLayersCounts)));
		}

		public TtfMode GetSubLayerMode(int layer) => _subLayerModes[layer];

		public void SetSubLayerMode(int layer, TtfMode mode) => Set(ref _subLayerModes[layer], mode);

		public StrokeType GetSubLayerStrokeType(int layer) => _subLayerStrokeTypes[layer];

		public void SetSubLayerStrokeType(int layer, StrokeType type) => Set(ref _subLayerStrokeTypes[layer], type);

		public float GetSubLayerStrokeRadius(int layer) => _subLayerStrokeRadii[layer];

		public void SetSubLayerStrokeRadius(int layer, float radius) => Set(ref _subLayerStrokeRadii[layer], radius);

		private void Set<T>(ref T field, T value)
		{
			if (!EqualityComparer<T>.Default.Equals(field, value))
			{
				field = value;
				Changed?.Invoke();
			}
		}
	}

	/// <summary>
	/// Makes glyph maps of one TrueType font; each map has its own font instance, so its size
	/// and stroke can be set apart from the others.
	/// </summary>
	public class TtfGlyphMapSource
	{
		private readonly TtfResource _resource;
		private readonly IPlatform _platform;

		public TtfGlyphMapSource(TtfResource resource, IPlatform platform)
		{
			_resource = resource;
			_platform = platform;
		}

		public TtfGlyphMap GetGlyphMap(bool premultAlpha)
		{
			return new TtfGlyphMap(_resource.CreateTtfFont(), _platform?.GraphicsDevice, premultAlpha);
		}
	}

	/// <summary>
	/// A glyph map rendered from a TrueType font on demand: glyphs are rendered in batches into an
	/// 8-bit coverage atlas, which is uploaded as a white texture with the coverage as alpha. A new
	/// character renders the atlas again with every glyph met so far; so does any change of the
	/// context.
	/// </summary>
	public class TtfGlyphMap : AbstractGlyphMap
	{
		private const int MaxAtlasSize = 2048;

		private readonly ITtfFont _font;
		private readonly IGraphicsDevice _device;
		private readonly bool _premultAlpha;
		private readonly Dictionary<int, Glyph> _glyphs = new Dictionary<int, Glyph>();
		private readonly Dictionary<int, SubGlyph[]> _subGlyphs = new Dictionary<int, SubGlyph[]>();
		private readonly List<int> _characters = new List<int>();
		private Texture2D _texture;
		private bool _dirty;

		private TtfGlyphMapContext _context = new TtfGlyphMapContext();

		/// <summary>
		/// The size, mode and stroke settings the glyphs are rendered with. A text component hands
		/// in its own context, so its settings reach the map: the glyphs are then rendered again.
		/// </summary>
		public TtfGlyphMapContext Context
		{
			get => _context;
			set
			{
				if (value == null || value == _context)
					return;
				_context.Changed -= OnContextChanged;
				_context = value;
				_context.Changed += OnContextChanged;
				OnContextChanged();
			}
		}

		public TtfGlyphMap(ITtfFont font, IGraphicsDevice device, bool premultAlpha)
		{
			_font = font;
			_device = device;
			_premultAlpha = premultAlpha;
			_font.Size = Context.Size;
			Context.Changed += OnContextChanged;
		}

		private void OnContextChanged()
		{
			_font.Size = Context.Size;
			_dirty = true;
			DoChange();
		}

		public override Texture2D Texture
		{
			get
			{
				Update();
				return _texture;
			}
		}

		public override int LineHeight => _font.Metrics.LineHeight;

		public override int BaseOffset => _font.Metrics.BaseLine;

		public override ref readonly FontMetrics Metrics => ref _font.Metrics;

		public override int SubLayersCount => Context.SubLayersCount;

		public override bool IsGlyphPresent(int first)
		{
			return _font.GetCharIndex(first) != 0;
		}

		public override int GetKerningValue(int first, int second)
		{
			return _font.GetKerningValue(first, second);
		}

		protected override int GetGlyphsInternal(string text, Glyph[] outGlyphs, SubGlyph[,] outSubGlyphs)
		{
			foreach (char c in text)
			{
				if (!_glyphs.ContainsKey(c) && !_characters.Contains(c))
				{
					_characters.Add(c);
					_dirty = true;
				}
			}
			Update();

			int layers = Math.Min(outSubGlyphs.GetLength(0), Context.SubLayersCount);
			int count = 0;
			for (int i = 0; i < text.Length && count < outGlyphs.Length; i++)
			{
				if (!_glyphs.TryGetValue(text[i], out Glyph glyph))
				{
					continue;
				}
				outGlyphs[count] = glyph;
				if (layers > 0 && _subGlyphs.TryGetValue(text[i], out SubGlyph[] subGlyphs))
				{
					for (int layer = 0; layer < layers; layer++)
					{
						outSubGlyphs[layer, count] = subGlyphs[layer];
					}
				}
				count++;
			}
			return count;
		}

		/// <summary> Renders the atlas again when characters were added or the context changed. </summary>
		private void Update()
		{
			if (!_dirty || _characters.Count == 0)
			{
				return;
			}
			_dirty = false;

			var descriptions = new GlyphDescription[_characters.Count];
			for (int i = 0; i < descriptions.Length; i++)
			{
				descriptions[i].CharIndex = (int)_font.GetCharIndex(_characters[i]);
			}

			var maxSize = new Size(MaxAtlasSize, MaxAtlasSize);
			GlyphBitmapDescription bitmap;
			if (Context.Mode == TtfMode.Stroke)
			{
				_font.RenderGlyphBatchStroke(descriptions, in maxSize, Context.StrokeType, Context.StrokeRadius, out bitmap);
			}
			else
			{
				_font.RenderGlyphBatch(descriptions, in maxSize, out bitmap);
			}

			try
			{
				float invWidth = bitmap.Width > 0 ? 1.0f / bitmap.Width : 0.0f;
				float invHeight = bitmap.Rows > 0 ? 1.0f / bitmap.Rows : 0.0f;
				_glyphs.Clear();
				_subGlyphs.Clear();
				for (int i = 0; i < descriptions.Length; i++)
				{
					ref GlyphDescription d = ref descriptions[i];
					var source = new Rectangle(d.OffsetInBitmapX, d.OffsetInBitmapY, d.GlyphSizeWidth, d.GlyphSizeHeight);
					var glyph = new Glyph(_characters[i], source, new Point(d.GlyphOffsetX, d.GlyphOffsetY),
						new Size(d.GlyphDimensionWidth, d.GlyphDimensionHeight), invWidth, invHeight);
					_glyphs[_characters[i]] = glyph;
					var layers = new SubGlyph[MaxSubLayersCounts];
					for (int layer = 0; layer < layers.Length; layer++)
					{
						layers[layer] = new SubGlyph(glyph);
					}
					_subGlyphs[_characters[i]] = layers;
				}
				UploadTexture(in bitmap);
			}
			finally
			{
				if (bitmap.Buffer != IntPtr.Zero)
				{
					_font.FreeGlyphBatch(in bitmap);
				}
			}
			DoChange();
		}

		private unsafe void UploadTexture(in GlyphBitmapDescription bitmap)
		{
			if (_device == null || bitmap.Buffer == IntPtr.Zero || bitmap.Width <= 0 || bitmap.Rows <= 0)
			{
				return;
			}
			var pixels = new uint[bitmap.Width * bitmap.Rows];
			byte* rows = (byte*)bitmap.Buffer;
			for (int y = 0; y < bitmap.Rows; y++)
			{
				byte* row = rows + y * bitmap.Pitch;
				for (int x = 0; x < bitmap.Width; x++)
				{
					uint a = row[x];
					uint c = _premultAlpha ? a : 0xFFu;
					// Rgba8888 keeps the bytes R, G, B, A in memory order.
					pixels[y * bitmap.Width + x] = c | (c << 8) | (c << 16) | (a << 24);
				}
			}
			fixed (uint* data = pixels)
			{
				Texture2D texture = _device.CreateTexture<Texture2D>(SurfaceFormat.Rgba8888, bitmap.Width, bitmap.Rows, _premultAlpha, new IntPtr(data));
				_texture?.Release();
				_texture = texture;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Context.Changed -= OnContextChanged;
				_texture?.Release();
				_texture = null;
				_font.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary> Finds a glyph map by font name. </summary>
	public interface IGlyphMapSource
	{
		AbstractGlyphMap GetGlyphMap(string name);
	}
}
