using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Utils;
using Spine;

namespace Evtero.Spine4.Tools
{
	/// <summary> Where Spine nodes read atlases, skeletons and page images: the content manager's files. </summary>
	public interface IStreamSource : ISpineFileSource
	{
	}

	/// <summary> Opens each file from the content manager as it is asked for. </summary>
	public class StreamSource : IStreamSource
	{
		private readonly IContentManager _contentManager;

		public StreamSource(IContentManager contentManager) => _contentManager = contentManager;

		public Stream Open(string name) => _contentManager.OpenStream(name);
	}

	/// <summary>
	/// Reads each file whole from the content manager once and serves it from memory after that,
	/// for platforms whose streams are slow to read in small pieces.
	/// </summary>
	public class CachedStreamSource : IStreamSource
	{
		private readonly IContentManager _contentManager;
		private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();

		public CachedStreamSource(IContentManager contentManager) => _contentManager = contentManager;

		public Stream Open(string name)
		{
			if (!_files.TryGetValue(name, out byte[] data))
			{
				using (Stream stream = _contentManager.OpenStream(name))
				using (var memory = new MemoryStream())
				{
					stream.CopyTo(memory);
					data = memory.ToArray();
				}
				_files[name] = data;
			}
			return new MemoryStream(data, false);
		}
	}

	/// <summary> Loads atlas page images as textures through the content manager, holding a reference to each. </summary>
	public class Texture2DLoader : TextureLoader
	{
		private readonly IContentManager _contentManager;

		public Texture2DLoader(IContentManager contentManager) => _contentManager = contentManager;

		public void Load(AtlasPage page, string path) => SetTexture(page, _contentManager.Load<Texture2D>(path));

		public async Task LoadAsync(AtlasPage page, string path) => SetTexture(page, await _contentManager.LoadAsync<Texture2D>(path));

		public void Unload(object texture) => (texture as IDisposable)?.Release();

		private static void SetTexture(AtlasPage page, Texture2D texture)
		{
			// A page whose image the platform can't decode stays without a texture: its regions are not drawn.
			if (texture == null)
			{
				return;
			}
			texture.AddReference();
			page.RendererObject = texture;
			if (page.Width == 0 || page.Height == 0)
			{
				page.Width = texture.Width;
				page.Height = texture.Height;
			}
		}
	}

	/// <summary>
	/// Draws a skeleton's region attachments in slot order as textured quads through the mesh
	/// batch. Spine's y axis points up, the scene's down: y is flipped.
	/// </summary>
	public class SkeletonRenderer
	{
		private static readonly ushort[] QuadIndices = { 0, 1, 2, 2, 3, 0 };
		private readonly RenderSupport _renderSupport;
		private readonly float[] _world = new float[8];
		private readonly float[] _uvs = new float[8];
		private readonly VertexPosition2DColorTexture[] _vertices = new VertexPosition2DColorTexture[4];

		public Skeleton Skeleton;

		public SkeletonRenderer(RenderSupport renderSupport) => _renderSupport = renderSupport;

		public void Draw(RenderContext renderContext, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, ref Color color)
		{
			if (Skeleton == null)
			{
				return;
			}
			var meshBatch = renderContext.MeshBatch;
			meshBatch.Begin();
			foreach (Slot slot in Skeleton.Slots)
			{
				if (!(slot.Attachment is RegionAttachment region) || !(region.Region.Page.RendererObject is Texture2D texture))
				{
					continue;
				}
				region.ComputeWorldVertices(slot.Bone, _world, _uvs);
				var tint = new Color(slot.R * region.R, slot.G * region.G, slot.B * region.B, slot.A * region.A);
				for (int i = 0; i < 4; i++)
				{
					_vertices[i] = new VertexPosition2DColorTexture(
						new Vector2D(_world[i * 2], -_world[i * 2 + 1]),
						new Vector2D(_uvs[i * 2], _uvs[i * 2 + 1]),
						tint);
				}
				meshBatch.PrepareNextBatch(PrimitiveType.TriangleList, texture, QuadIndices.Length, _vertices.Length);
				meshBatch.AddMesh(QuadIndices, _vertices, ref position, ref origin, ref transform, ref color);
			}
		}
	}

	/// <summary>
	/// Skins chosen by group (body, hat, ...): the skeleton wears all the chosen skins combined,
	/// a later group's attachment winning over an earlier one's.
	/// </summary>
	public class SkinGroup
	{
		private readonly Dictionary<string, string> _chosen = new Dictionary<string, string>();
		private readonly List<string> _order = new List<string>();

		public Skeleton Skeleton;

		public void SetSkin(string group, string name)
		{
			if (!_chosen.ContainsKey(group))
			{
				_order.Add(group);
			}
			_chosen[group] = name;
			if (Skeleton == null)
			{
				return;
			}
			var combined = new Skin(string.Join("+", _chosen.Values));
			foreach (string g in _order)
			{
				Skin skin = Skeleton.Data.FindSkin(_chosen[g]);
				if (skin != null)
				{
					combined.AddSkin(skin);
				}
			}
			Skeleton.SetSkin(combined);
		}
	}
}
