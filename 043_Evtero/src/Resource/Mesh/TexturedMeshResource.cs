using Evtero.Graphics;

namespace Evtero.Resource.Mesh
{
	/// <summary>
	/// A package's mesh frames with the name of the texture they are drawn with; the reader loads
	/// that texture and pairs the two into TexturedMeshFrames.
	/// </summary>
	public class TexturedMeshResource<TIndex, TVertex>
		where TIndex : unmanaged
		where TVertex : unmanaged
	{
		public readonly string TextureName;
		public readonly MeshFrames<TIndex, TVertex> Mesh;

		public TexturedMeshResource(string textureName, MeshFrames<TIndex, TVertex> mesh)
		{
			TextureName = textureName;
			Mesh = mesh;
		}
	}
}
