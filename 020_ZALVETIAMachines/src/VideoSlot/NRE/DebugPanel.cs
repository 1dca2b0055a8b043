/*
 * Debug overlay that times each reel's spin phases. It shows them both as millisecond figures in
 * text fields of a loaded scene and as coloured bars under per-reel placeholders. The constructor
 * subscribes to every reel's LeaveState and to the frame pulse. Each frame, UpdateSelf records the
 * running time of every reel's current state, while leaving a state adds its duration to that
 * reel's total. When any reel leaves Stopped, the timings and bars of all reels are cleared.
 * Dispose removes both subscriptions and disposes the scene and the content manager it was given.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Renderers;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using Evtero.Utils;
using ReelsEngine;

namespace ZALVETIA.Machines.VideoSlot.NRE {
	public class DebugPanel : SceneObject {
		#region Constants

		private enum TimingState {
			Accelerating,
			Continuing,
			Bounce,
			TotalSpin,
			SpinDelay,
			/// <summary>
			/// Count sizes each reel's counter array and is also the stride of the text ids built
			/// in Update(int, TimingState).
			/// </summary>
			Count
		}

		private enum GraphicsState {
			Starting,
			Accelerating,
			Continuing,
			Stopping,
			Bounce,
			Count
		}

		private struct GraphicsEntry {
			public GraphicsState state;
			public int time;
		}

		/// <summary>
		/// Milliseconds that map to the full container width when DrawSelf scales bar lengths.
		/// </summary>
		private const int TotalTime = 15000;

		/// <summary>
		/// DrawSelf looks these up by reel index to anchor each reel's row of bars.
		/// </summary>
		private static string[]GraphicsPlaceholders = { 
			"acceleratingtime.textsprite", 
			"continuingtime.textsprite", 
			"bouncetime.textsprite", 
			"totalspintime.textsprite", 
			"spinstartdelay.textsprite" };

		/// <summary>
		/// One colour per GraphicsState value, picked by the state of each bar segment.
		/// </summary>
		private static Color[] StatesColors = { 
			new Color (0xFF333745u),
			new Color (0xFFF6F792u),
			new Color (0xFF77C4D3u),
			new Color (0xFFCCCCCCu),
			new Color (0xFFEA2E49u) };

		#endregion

		#region Variables

		private IContentManager m_contentManager;
		private SceneObject m_scene;

		private readonly SpriteRenderer m_lineSprite;

		/// <summary>
		/// Per reel, one time in ms for each TimingState. A value of -1 means not yet recorded and
		/// is shown as a dash.
		/// </summary>
		private int[][] m_timings;
		/// <summary>
		/// Per reel, the ordered bar segments that are drawn left to right.
		/// </summary>
		private List<GraphicsEntry>[] m_graphics;
		/// <summary>
		/// Per reel, the summed durations of every state left since the last reset, shown as the
		/// TotalSpin figure.
		/// </summary>
		private int[] m_totalTime;

		private readonly ReelsEngine m_reelsEngine;
		private Effect m_effect; // This way we don't need to change it all the time.

		#endregion

		#region Constructor

		public DebugPanel (Slots.Common.SlotsGame game, SpriteRenderer lineSprite, ReelsEngine reelsEngine, IContentManager contentManager) : base (game) {
			m_contentManager = contentManager;
			m_lineSprite = lineSprite;
			m_reelsEngine = reelsEngine;

			int reelCount = reelsEngine.GetReelsCount ();
			m_timings = new int[reelCount][];
			m_graphics = new List<GraphicsEntry>[reelCount];
			m_totalTime = new int[reelCount];

			for (int i = 0; i < reelCount; i++) {
				m_timings[i] = new int[(int)TimingState.Count];
				m_graphics[i] = new List<GraphicsEntry> ();
				m_reelsEngine.GetReel (i).LeaveState += OnReelLeaveState;
			}

			var sceneResource = m_contentManager.Load<SceneResource> ("scene.object");
			var builder = new SceneBuilder ();
			m_scene = builder.BuildScene (game, m_contentManager, sceneResource);

			m_scene.DrawOrder = -1;
			AddChild (m_scene);

			// Sets every counter to -1 before the first text refresh, so all fields start as
			// dashes.
			ResetTimes ();

			Update ();

			m_effect = new VertexColor (RenderSupport);
			// Updates the graphics.
			FramePulse.FramePulsate += UpdateSelf;
		}

		#endregion

		private void ResetTimes () {
			for (int i = 0; i < m_graphics.Length; i++) {
				m_graphics [i].Clear ();
			}

			for (int i = 0; i < m_timings.Length; i++) {
				int[] stateTimes = m_timings [i];
				for (int j = 0; j < stateTimes.Length; j++) {
					stateTimes [j] = -1;
				}

				m_totalTime [i] = 0;
			}
		}

		private void SetReelStateTime (int reel, Reel.State state, float stateTime) {
			// Seconds become whole milliseconds by truncation: 1.2345 s gives 1234.
			int msStateTime = (int)(stateTime * 1000.0f);
			GraphicsState graphicsState = GraphicsState.Count;
			// Stopping adds a bar segment but has no text counter. ContinueSpin and InitiateSpin
			// share the Continuing counter. Any other state leaves graphicsState at Count, so
			// nothing is recorded.
			switch (state) {
				case Reel.State.ReelsStop:
					graphicsState = GraphicsState.Starting;

					SetTiming (reel, TimingState.SpinDelay, msStateTime);
					break;
				case Reel.State.Slip:
					graphicsState = GraphicsState.Accelerating;

					SetTiming (reel, TimingState.Accelerating, msStateTime);
					break;
				case Reel.State.ContinueSpin:
				case Reel.State.InitiateSpin:
					graphicsState = GraphicsState.Continuing;

					SetTiming (reel, TimingState.Continuing, msStateTime);
					break;
				case Reel.State.Stopping:
					graphicsState = GraphicsState.Stopping;
					break;
				case Reel.State.Bounce:
					graphicsState = GraphicsState.Bounce;

					SetTiming (reel, TimingState.Bounce, msStateTime);
					SetTiming (reel, TimingState.TotalSpin, m_totalTime[reel]);
					break;
			}

			if (graphicsState != GraphicsState.Count) {
				List<GraphicsEntry> entries = m_graphics [reel];
				// A new segment starts when the state changed or its time went backwards, which
				// means the state was entered again. Otherwise the last segment's time is updated
				// in place. For example, Accelerating reported at 100 then 200 ms keeps one
				// segment of 200, and Continuing at 50 then appends a second.
				if (entries.Count == 0 || entries [entries.Count - 1].state != graphicsState ||
					entries [entries.Count - 1].time > msStateTime) {
					GraphicsEntry entry;
					entry.state = graphicsState;
					entry.time = msStateTime;
					entries.Add (entry);
				} else {
					// GraphicsEntry is a struct, so the copy is changed and then written back into
					// the list.
					GraphicsEntry entry = entries [entries.Count - 1];
					entry.time = msStateTime;

					entries [entries.Count - 1] = entry;
				}
			}
		}

		private void OnReelLeaveState (int reel, Reel.State state, float stateTime) {
			int msStateTime = (int)(stateTime * 1000.0f);
			// Every state left adds to the total, including ContinueSpin, which the switch
			// ignores.
			m_totalTime [reel] += msStateTime;
			switch (state) {
				case Reel.State.ReelsStop:
				case Reel.State.Slip:
				case Reel.State.InitiateSpin:
				case Reel.State.Stopping:
				case Reel.State.Bounce:
					SetReelStateTime (reel, state, stateTime);
					break;
				case Reel.State.Stopped:
					// Clears all reels, not only the one that reported, then redraws every field
					// as a dash.
					ResetTimes ();
					Update ();

					break;
			}
		}

		protected override void Dispose (bool disposing) {
			if (disposing) {
				FramePulse.FramePulsate -= UpdateSelf;
				// m_timings has one row per reel, so its length serves as the reel count.
				for (int i = 0; i < m_timings.Length; i++) {
					m_reelsEngine.GetReel (i).LeaveState -= OnReelLeaveState;
				}
				m_scene.Dispose ();
				m_contentManager.Dispose ();
			}

			base.Dispose (disposing);
		}

		private void SetTiming (int reel, TimingState state, int time) {
			m_timings [reel] [(int)state] = time;

			Update (reel, state);
		}

		private void Update (int reel, TimingState counter) {
			int[] counters = m_timings [reel];

			// Text ids are numbered from 1 in reel-major order: reel 1 with Bounce (2) gives 1 * 5
			// + 2 + 1 = 8, so "8.text".
			string textId = string.Format ("{0}.text", reel * (int)TimingState.Count + (int)counter + 1);
			var text = m_scene.FindById<BitmapTextSceneObject> (textId);

			int time = counters [(int)counter];
			if (time >= 0) {
				text.TextRenderer.Text = time.ToCommaSeparatedString ();
			} else {
				text.TextRenderer.Text = "-";
			}
		}

		private void Update () {
			for (int j = 0; j < m_timings.Length; j++) {
				for (int i = 0; i < (int)TimingState.Count; i++) {
					Update (j, (TimingState)i);
				}
			}
		}

		protected void UpdateSelf (float time) {
			for (int i = 0; i < m_timings.Length; i++) {
				Reel reel = m_reelsEngine.GetReel (i);
				SetReelStateTime (i, reel.GetCurrentState (), reel.GetStateTime ());
			}
		}

		protected override void DrawSelf (RenderContext renderContext) {
			// Blending and depth testing are off and the vertex-colour effect is active while the
			// bars draw. PopStates at the end restores the previous states.
			renderContext.BatchStateManager.PushStates (RenderSupport.BlendStatesManager.Disabled,
				null, null,
				RenderSupport.DepthStencilStatesManager.Disabled,
				null,
				m_effect);

			// The sprite's first frame width is the unscaled bar length, so scaling X by
			// graphicWidth / lineWidth stretches the bar to exactly graphicWidth.
			float lineWidth = m_lineSprite.SpriteFrameSheet.FrameArray [0].Dimension.Width;
			float maxTime = TotalTime;

			float width = m_scene.FindById<SceneObject> ("container").Size.Width;
			for (int i = 0; i < m_graphics.Length; i++) {
				var time = m_scene.FindById<SpriteSceneObject> (GraphicsPlaceholders[i]);
				// Each row starts below its placeholder by 1.2 times the placeholder's height.
				Vector2D position = time.TransformModel.WorldTransform.Position + new Vector2D (0.0f, time.Size.Height * 1.2f);

				List<GraphicsEntry> graphics = m_graphics [i];
				foreach (GraphicsEntry graphic in graphics) {
					// For example, 3000 ms in a 600-wide container gives 3000 / 15000 * 600 = 120.
					// Segments of zero width are skipped and do not advance the position.
					float graphicWidth = (graphic.time / maxTime) * width;
					if (graphicWidth > 0) {
						Matrix2D.Scale (Matrix2D.Identity, new Vector2D (graphicWidth / lineWidth, 0.5f), out Matrix2D transform);

						m_lineSprite.Draw (position, Vector2D.Zero, transform, StatesColors[(int)graphic.state], renderContext.QuadBatch);

						position.X += graphicWidth;
					}
				}
			}

			renderContext.BatchStateManager.PopStates ();
		}
	}
}
