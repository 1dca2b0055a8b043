using Evtero.Models;

namespace Evtero.Scene.V3._3D
{
	/// <summary>
	/// A camera placed by the node. With a target it looks at the target's world position; its
	/// CameraModel's view and projection are worked out again after each update (the aspect comes
	/// from the ViewNode above it).
	/// </summary>
	public class CameraNode : Abstract3DNode
	{
		public readonly CameraModel CameraModel;

		private readonly Models.TargetModel _target;

		/// <summary>
		/// The transform of the node the camera looks at, or null.
		/// </summary>
		public Transform3DModel TargetModel;

		public CameraNode(Game game) : base(game)
		{
			CameraModel = new CameraModel(TransformModel);
			_target = new Models.TargetModel(CameraModel);
		}

		public override void Update(GameTime time, Transform3DModel transformModel, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, customModels);
			if (TargetModel != null)
				_target.Calculate(TargetModel);
			CameraModel.Calculate();
		}
	}
}
