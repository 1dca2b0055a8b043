using Evtero;
using Evtero.Graphics;
using Evtero.Content;

namespace Evtero.Scene.V3
{
	/// <summary>
	/// TexturedSkinnerNode : TexturedSkinnerNode&lt;SkinnedPositionInterpolator, SkinnedUvInterpolator&gt;
	/// </summary>
	public class TexturedSkinnerNode : Evtero.Scene.V3.TexturedSkinnerNode<Evtero.Graphics.SkinnedPositionInterpolator, Evtero.Graphics.SkinnedUvInterpolator>
	{
		/// <summary>
		/// Construct a skinned node with specific content manager
		/// </summary>
		public TexturedSkinnerNode(Game game, IContentManager manager) : base(game, manager)
		{

		}
	}
}
