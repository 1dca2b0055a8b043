/*
 * A fullscreen game that renders a root node in an orthographic coordinate system. Touch gestures
 * are translated into that system and forwarded to EventPropagator, whose root follows Root.
 * Setting CoordinateSystem or a display mode change recomputes the viewport. The new viewport goes
 * to the translator along with the coordinate system, and resets the default projection and
 * rasterizer viewport. Each frame clears all planes with ClearColor, ClearDepth and ClearStencil
 * before base rendering.
 */
using System;

using Evtero.Scene.V3;
using Evtero.Input;
using Evtero.Graphics;
using Evtero.Graphics.States;

namespace Evtero
{
	public class DefaultGameV3<T> : GameV3 where T : AbstractNode
	{
		public readonly GesturesTranslator GesturesTranslator;
		public readonly EventPropagator EventPropagator;

		RectangleF _coordinateSystem;
		T _root;

		public int ClearStencil;
		public Color ClearColor = Color.Black;
		public float ClearDepth = 1.0f;
		public DefaultGameV3(Platform.IPlatform platform, int seed) : base(platform, seed)
		{
			GameView.Fullscreen = true;
			GameView.KeepScreenOn = true;
			GameView.DisplayModeChange += GameView_DisplayModeChange;

			// The default context (read by every render buffer) takes the state with the viewport on;
			// the display mode handler sets its viewport.
			RenderSupport.DefaultRasterizerContext.State = RenderSupport.RasterizerStatesManager.ScissorDisableViewPortEnable;

			EventPropagator = new EventPropagator(null);
			// The empty rectangle and viewport are placeholders until the call at the end of the
			// constructor.
			GesturesTranslator = new GesturesTranslator(Platform.TouchPanel, RectangleF.Empty, ViewPort.Empty);
			// This subscription needs EventPropagator, which is why EventPropagator is constructed
			// first.
			GesturesTranslator.Translated += ev => EventPropagator.SendEvent(ev);

			// Until CoordinateSystem is set, this runs with the field's default value.
			GameView_DisplayModeChange(GameView.CurrentDisplayMode);
		}
		public DefaultGameV3(Platform.IPlatform platform) : this(platform, Environment.TickCount) { }

		public RectangleF CoordinateSystem
		{
			get { return _coordinateSystem; }
			set
			{
				_coordinateSystem = value;
				UpdateCoordinateSystem(value, GameView.CurrentDisplayMode);
			}
		}
		public T Root
		{
			get { return _root; }
			set
			{
				_root = value;
				EventPropagator.Root = value;
			}
		}
		private void GameView_DisplayModeChange(Platform.DisplayMode mode)
		{
			UpdateCoordinateSystem(_coordinateSystem, mode);
		}

		private void UpdateCoordinateSystem(RectangleF coordinateSystem, Platform.DisplayMode mode)
		{
			// The rectangle is passed by ref, so any change CreateViewPort makes reaches the
			// translator and the projection below, while the field keeps the value that was set.
			ViewPort viewport = ViewPort.CreateViewPort(mode.Width, mode.Height, ref coordinateSystem, AspectMode.None);

			GesturesTranslator.CoordinateSystem = coordinateSystem;
			GesturesTranslator.ViewPort = viewport;

			RenderSupport.DefaultProjectionState = new ProjectionState(ProjectionDescription.Orthogonal(coordinateSystem));
			RenderSupport.DefaultRasterizerContext.ViewPort = viewport;
		}

		protected override void OnRenderFrame(RenderContext renderContext)
		{
			renderContext.DeviceContext.Clear(ClearPlane.All, ClearColor, ClearDepth, ClearStencil);

			base.OnRenderFrame(renderContext);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The translator is released only on explicit disposal, not from a finalizer.
				GesturesTranslator.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
