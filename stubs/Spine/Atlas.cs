// Stand-in for the Spine runtime: texture atlases in the text format the Spine packer writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Spine
{
	/// <summary> Where the runtime reads atlas, skeleton and image files, by name. </summary>
	public interface ISpineFileSource
	{
		Stream Open(string name);
	}

	/// <summary> Makes the textures of atlas pages; the result goes to AtlasPage.RendererObject. </summary>
	public interface TextureLoader
	{
		void Load(AtlasPage page, string path);

		Task LoadAsync(AtlasPage page, string path);

		void Unload(object texture);
	}

	public class AtlasPage
	{
		public string Name;
		public int Width;
		public int Height;
		public object RendererObject;
	}

	/// <summary>
	/// A packed image: its place in the page and UVs, whether it is stored turned 90 degrees
	/// clockwise, and the whitespace the packer stripped (offsets and original size).
	/// </summary>
	public class AtlasRegion
	{
		public AtlasPage Page;
		public string Name;
		public int X, Y, Width, Height;
		public float U, V, U2, V2;
		public float OffsetX, OffsetY;
		public int OriginalWidth, OriginalHeight;
		public bool Rotate;
	}

	/// <summary>
	/// Pages and regions of an atlas file, read when made; Load makes the page textures through
	/// the texture loader.
	/// </summary>
	public class Atlas
	{
		private readonly TextureLoader _textureLoader;
		private readonly string _directory;
		private bool _loaded;

		public readonly string Name;
		public readonly List<AtlasPage> Pages = new List<AtlasPage>();
		public readonly List<AtlasRegion> Regions = new List<AtlasRegion>();

		public Atlas(string name, ISpineFileSource source, TextureLoader textureLoader)
		{
			Name = name;
			_textureLoader = textureLoader;
			_directory = Path.GetDirectoryName(name) ?? string.Empty;
			using (Stream stream = source.Open(name))
			using (var reader = new StreamReader(stream))
			{
				Read(reader);
			}
		}

		public AtlasRegion FindRegion(string name)
		{
			foreach (AtlasRegion region in Regions)
			{
				if (region.Name == name)
				{
					return region;
				}
			}
			return null;
		}

		public void Load()
		{
			if (_loaded)
			{
				return;
			}
			foreach (AtlasPage page in Pages)
			{
				_textureLoader?.Load(page, Path.Combine(_directory, page.Name).Replace('\\', '/'));
			}
			_loaded = true;
		}

		public async Task LoadAsync()
		{
			if (_loaded)
			{
				return;
			}
			foreach (AtlasPage page in Pages)
			{
				if (_textureLoader != null)
				{
					await _textureLoader.LoadAsync(page, Path.Combine(_directory, page.Name).Replace('\\', '/'));
				}
			}
			_loaded = true;
		}

		public void Dispose()
		{
			foreach (AtlasPage page in Pages)
			{
				if (page.RendererObject != null)
				{
					_textureLoader?.Unload(page.RendererObject);
					page.RendererObject = null;
				}
			}
			_loaded = false;
		}

		/// <summary>
		/// Reads both layouts: a page name, its "key: values" lines, then each region's name and its
		/// values (bounds/offsets, or the older xy/size/orig/offset); a blank line ends a page.
		/// </summary>
		private void Read(TextReader reader)
		{
			AtlasPage page = null;
			AtlasRegion region = null;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string trimmed = line.Trim();
				if (trimmed.Length == 0)
				{
					Finish(region);
					page = null;
					region = null;
					continue;
				}
				int colon = trimmed.IndexOf(':');
				if (colon < 0)
				{
					Finish(region);
					region = null;
					if (page == null)
					{
						page = new AtlasPage { Name = trimmed };
						Pages.Add(page);
					}
					else
					{
						region = new AtlasRegion { Page = page, Name = trimmed, OriginalWidth = -1, OriginalHeight = -1 };
						Regions.Add(region);
					}
					continue;
				}
				string key = trimmed.Substring(0, colon).Trim();
				int[] values = Ints(trimmed.Substring(colon + 1));
				string text = trimmed.Substring(colon + 1).Trim();
				if (region == null)
				{
					if (key == "size" && values.Length >= 2)
					{
						page.Width = values[0];
						page.Height = values[1];
					}
					continue;
				}
				switch (key)
				{
					case "xy": region.X = values[0]; region.Y = values[1]; break;
					case "size": region.Width = values[0]; region.Height = values[1]; break;
					case "bounds": region.X = values[0]; region.Y = values[1]; region.Width = values[2]; region.Height = values[3]; break;
					case "orig": region.OriginalWidth = values[0]; region.OriginalHeight = values[1]; break;
					case "offset": region.OffsetX = values[0]; region.OffsetY = values[1]; break;
					case "offsets":
						region.OffsetX = values[0]; region.OffsetY = values[1];
						region.OriginalWidth = values[2]; region.OriginalHeight = values[3];
						break;
					case "rotate": region.Rotate = text == "true" || text == "90"; break;
				}
			}
			Finish(region);
		}

		private static void Finish(AtlasRegion region)
		{
			if (region == null)
			{
				return;
			}
			if (region.OriginalWidth < 0)
			{
				region.OriginalWidth = region.Width;
				region.OriginalHeight = region.Height;
			}
			float w = region.Page.Width > 0 ? region.Page.Width : 1;
			float h = region.Page.Height > 0 ? region.Page.Height : 1;
			int storedWidth = region.Rotate ? region.Height : region.Width;
			int storedHeight = region.Rotate ? region.Width : region.Height;
			region.U = region.X / w;
			region.V = region.Y / h;
			region.U2 = (region.X + storedWidth) / w;
			region.V2 = (region.Y + storedHeight) / h;
		}

		private static int[] Ints(string values)
		{
			var result = new List<int>();
			foreach (string part in values.Split(','))
			{
				if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
				{
					result.Add(value);
				}
			}
			while (result.Count < 4)
			{
				result.Add(0);
			}
			return result.ToArray();
		}
	}
}
