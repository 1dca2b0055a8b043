using Evtero.Models;

namespace Evtero.Scene.V3._3D
{
	/// <summary>
	/// A directional light. With a target, its direction runs from the node's world position to
	/// the target's; without one it keeps the direction set on its LightModel.
	/// </summary>
	public class DirectionLightNode : Abstract3DNode
	{
		public readonly DirectionalLightModel LightModel = new DirectionalLightModel();

		/// <summary>
		/// The transform of the node the light points at, or null.
		/// </summary>
		public Transform3DModel TargetModel;

		public DirectionLightNode(Game game) : base(game)
		{
		}

		public override void Update(GameTime time, Transform3DModel transformModel, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, customModels);
			if (TargetModel == null)
				return;
			Matrix4D.GetTranslation(in TransformModel.worldTransform, out var position);
			Matrix4D.GetTranslation(in TargetModel.worldTransform, out var target);
			Vector3D.Subtract(in target, in position, out var direction);
			// A target at the light's own position leaves the last direction.
			if (direction.X != 0f || direction.Y != 0f || direction.Z != 0f)
				Vector3D.Normalize(in direction, out LightModel.Parameters.Direction);
		}
	}
}
