using Evtero.Components;
using Evtero.Graphics;

namespace Evtero.Scene.V3
{
	/// <summary>
	/// Draws out everything batched so far before its place in the draw order, then draws its
	/// children; the states pushed above it stay in effect.
	/// </summary>
	public class FlushNode : AbstractNode
	{
		public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public override PropertyMap GetPropertyMap() => PropertyMap;

		protected static new PropertyMap RegisterProperties(PropertyMap map) => AbstractNode.RegisterProperties(map);

		public FlushNode(Game game) : base(game)
		{
		}

		public override void Draw(RenderContext renderContext)
		{
			renderContext.BatchStateManager.Flush();
			base.Draw(renderContext);
		}
	}
}
