using System;
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Models;

namespace Evtero.Scene.V3._3D
{
	/// <summary>
	/// The root of a 3D view: its ViewModel (camera and ambient colour) goes down with the custom
	/// models, the camera's aspect follows the current display mode, and what is below it draws
	/// under the camera's view and projection.
	/// </summary>
	public class ViewNode : Container3DNode
	{
		public readonly ViewModel ViewModel = new ViewModel();

		private AbstractModel[] _customModels = Array.Empty<AbstractModel>();

		private readonly ProjectionState _projectionState = new ProjectionState();

		public ViewNode(Game game, int capacity = 0) : base(game, capacity)
		{
		}

		public override void Update(GameTime time, Transform3DModel transformModel, AbstractModel[] customModels)
		{
			var camera = ViewModel.CameraModel;
			if (camera != null)
			{
				var mode = Game.GameView.CurrentDisplayMode;
				if (mode.Height != 0)
				{
					float aspect = (float)mode.Width / mode.Height;
					if (camera.Aspect != aspect)
						camera.Aspect = aspect;
				}
			}

			int length = Math.Max(customModels.Length, Math.Max(ModelsRegistrator3D.DefaultModelsRegistrator.ModelsCount, ViewModel.IntType + 1));
			if (_customModels.Length != length)
				_customModels = new AbstractModel[length];
			Array.Clear(_customModels, 0, _customModels.Length);
			Array.Copy(customModels, _customModels, customModels.Length);
			_customModels[ViewModel.IntType] = ViewModel;
			base.Update(time, transformModel, _customModels);
		}

		public override void Draw(RenderContext renderContext)
		{
			if (ViewModel.CameraModel == null)
			{
				base.Draw(renderContext);
				return;
			}
			ViewModel.CalculateProjection(out _projectionState.Projection);
			renderContext.BatchStateManager.PushStates(null, null, null, null, _projectionState, null);
			base.Draw(renderContext);
			renderContext.BatchStateManager.PopStates();
		}
	}
}
