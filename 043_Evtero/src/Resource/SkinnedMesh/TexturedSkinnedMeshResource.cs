/*
 * Pairs a texture name with a skinned mesh. Both are set once in the constructor and held in
 * readonly fields.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Resource.SkinnedMesh;

namespace Evtero.Resource.SkinnedMesh
{
	public class TexturedSkinnedMeshResource
	{
		public readonly string TextureName;
		public readonly Evtero.Graphics.SkinnedMesh SkinnedMesh;

		public TexturedSkinnedMeshResource(string textureName, Evtero.Graphics.SkinnedMesh skinnedMesh)
		{
			TextureName = textureName;
			SkinnedMesh = skinnedMesh;
		}
	}
}
