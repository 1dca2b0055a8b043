using System;
using Evtero.Models;

namespace Evtero.Scene.V3._3D
{
	/// <summary>
	/// A 3D container that lights what is below it: its MultiLightModel goes down with the custom
	/// models, where the 3D effects find the lights.
	/// </summary>
	public class MultiLightModelNode : Container3DNode
	{
		public readonly MultiLightModel MultiLightModel = new MultiLightModel();

		private AbstractModel[] _customModels = Array.Empty<AbstractModel>();

		public MultiLightModelNode(Game game, int capacity = 0) : base(game, capacity)
		{
		}

		public override void Update(GameTime time, Transform3DModel transformModel, AbstractModel[] customModels)
		{
			int length = Math.Max(customModels.Length, Math.Max(ModelsRegistrator3D.DefaultModelsRegistrator.ModelsCount, MultiLightModel.IntType + 1));
			if (_customModels.Length != length)
				_customModels = new AbstractModel[length];
			Array.Clear(_customModels, 0, _customModels.Length);
			Array.Copy(customModels, _customModels, customModels.Length);
			_customModels[MultiLightModel.IntType] = MultiLightModel;
			base.Update(time, transformModel, _customModels);
		}
	}
}
