/*
 * Runs a generic popup whose scene is loaded by name through an IResourceFactory and placed under
 * a new root SceneObject. CenterPopup places it on the lobby coordinate screen. The popup is also
 * a dispose owner: objects registered through AddOwnership are held by the game's DisposeCollector
 * under this popup and released when it is disposed.
 */
using System.Collections.Generic;
using Core.Utils;
using Evtero;
using Evtero.Scene.V2;
using Slots.Common.Exceptions;
using Slots.Common.Machines;
using Slots.Common.Scene.Resources;
using ContentSystem.Scenes;
using System;

namespace ZALVETIA.Common.UserInterface.Popups
{
	public class InnerPopup<T> : Popup<T>, IDisposableOwner
	{
		private readonly IResourceFactory _resourceFactory;

		/// <summary>
		/// The base gets the static Game instance and null. The scene name is set afterwards, and
		/// LoadScene uses it.
		/// </summary>
		public InnerPopup(IResourceFactory resourceFactory, string sceneName) : base(ZALVETIA.Common.Model.Utils.Static.Game, null)
		{
			_resourceFactory = resourceFactory;
			SceneName = sceneName;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				Game.DisposeCollector.DisposeAndRemove(this);
			}
        }

		/// <summary>
		/// Both origin and position start at the screen center. Then X is replaced by half the
		/// screen width minus half the scene width, while Y stays at the center. For example, a
		/// 1280-wide screen and an 800-wide scene give X = 640 - 400 = 240. The force flag is not
		/// used.
		/// </summary>
		protected override void CenterPopup(bool force = false)
		{
            var screenRect = RectangleF.ToRectangle(Game.DeviceScreen.LobbyCoordinateSystem);

			SceneObject.TransformModel.Origin = new Vector2D(screenRect.Width * 0.5f, screenRect.Height * 0.5f);
			SceneObject.TransformModel.Position = SceneObject.TransformModel.Origin;

			var halfWidth = screenRect.Width * 0.5f;
			var tableLeft = _sceneObject.Size.Width * 0.5f;
			_sceneObject.TransformModel.Position = new Vector2D(halfWidth - tableLeft, _sceneObject.TransformModel.Position.Y);

			CenterForPortrait(SceneObject);
		}

		protected override void LoadScene()
		{
			using (StopwatchHelper.Profile(string.Format("{0} loading in content manager", GetType().Name),
				(x) => Log.Trace(x)))
			{
				_sceneObject = _resourceFactory.Load<SceneObject>(SceneName, this);
			}

			// A null load becomes a ResourceException that names the scene, so the popup never
			// goes on with an empty scene.
			if (_sceneObject == null)
			{
                throw new ResourceException("Resource '" + SceneName + "' couldn't be loaded.");
			}

			_scene = new SceneObject(this.Game);
			_scene.AddChild(_sceneObject);
		}

		/// <summary>
		/// Both ownership methods return what the collector returns, so they can wrap an expression
		/// inline.
		/// </summary>
		public T0 AddOwnership<T0>(T0 obj) where T0 : IDisposable
		{
			return Game.DisposeCollector.Add(this, obj);
		}

		public T0 RemoveOwnership<T0>(T0 obj) where T0 : IDisposable
		{
			return Game.DisposeCollector.Remove(this, obj);
		}
	}
}
