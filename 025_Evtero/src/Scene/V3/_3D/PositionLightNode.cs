using Evtero.Models;

namespace Evtero.Scene.V3._3D
{
	/// <summary>
	/// A point light placed by the node: after each update its LightModel holds the node's world
	/// position.
	/// </summary>
	public class PositionLightNode : Abstract3DNode
	{
		public readonly PointLightModel LightModel = new PointLightModel();

		public PositionLightNode(Game game) : base(game)
		{
		}

		public override void Update(GameTime time, Transform3DModel transformModel, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, customModels);
			Matrix4D.GetTranslation(in TransformModel.worldTransform, out LightModel.Position);
			LightModel.Parameters.Position = LightModel.Position;
		}
	}
}
