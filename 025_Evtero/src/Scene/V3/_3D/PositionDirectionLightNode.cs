using Evtero.Models;

namespace Evtero.Scene.V3._3D
{
	/// <summary>
	/// A spot light: placed at the node's world position and, with a target, aimed at the target's
	/// world position.
	/// </summary>
	public class PositionDirectionLightNode : Abstract3DNode
	{
		public readonly SpotLightModel LightModel = new SpotLightModel();

		/// <summary>
		/// The transform of the node the light points at, or null.
		/// </summary>
		public Transform3DModel TargetModel;

		public PositionDirectionLightNode(Game game) : base(game)
		{
		}

		public override void Update(GameTime time, Transform3DModel transformModel, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, customModels);
			Matrix4D.GetTranslation(in TransformModel.worldTransform, out LightModel.Parameters.Position);
			if (TargetModel != null)
				Matrix4D.GetTranslation(in TargetModel.worldTransform, out LightModel.Parameters.TargetPosition);
		}
	}
}
