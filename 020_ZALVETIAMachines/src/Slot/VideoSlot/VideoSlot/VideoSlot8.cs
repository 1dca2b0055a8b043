/*
 * A selectable video slot for machine 8 that builds a Slot8 and plays scatter sounds during
 * scatter selection, fading the machine sprite and changing its draw order until the scatter
 * finishes. It also shows a popup announcing newly won free spins. OnEnterState compares each spin
 * result's free-spin total with currentSessionSpinCount, the total already announced in this
 * session. When the total has grown, or free spins are entered from any state other than Spin,
 * Respin shows the popup with the difference. The base state entry then waits until the popup's
 * appear-then-hide sequence is done.
 */
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	/// <summary>
	/// Selectable video slot V8 with a respin popup during free spins.
	/// </summary>
	public class VideoSlot8 : SelectableVideoSlot
	{
		#region private fields

		/// <summary>
		/// Marks that no free-spin total has been recorded yet; this differs from 0, which is set
		/// once free spins run out.
		/// </summary>
		private const int DEFAULT_CURRENTSESSIONSPINCOUNT = -1;

		private readonly ActionBuilder m_actionBuilder = new ActionBuilder();

		/// <summary>
		/// Set when scatter processing starts and cleared on the next entry into the Spin state.
		/// </summary>
		private bool isScatterStarted;

		/// <summary>
		/// Draw order and colour of the machine sprite, saved before scatter so ScatterFinished can
		/// restore them.
		/// </summary>
		private int m_currentDrawOrder;

		/// <summary>
		/// Free-spin total already announced this session, compared against
		/// m_spinResult.totalFreeSpins to detect newly won spins.
		/// </summary>
		private int currentSessionSpinCount = DEFAULT_CURRENTSESSIONSPINCOUNT;

		private Color m_currentColor;

		/// <summary>
		/// Drives the respin popup sequence from the frame pulse, and is kept so Destroy can stop
		/// it.
		/// </summary>
		private ActionActivator m_tooltipActivator;

		private SequenceInterval m_respinPopupAction;

		/// <summary>
		/// Previous plugin state, written at the end of OnEnterState.
		/// </summary>
		private VideoSlotPluginState m_currentState;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="VideoSlot8"/> class.
		/// </summary>
		/// <param name="game"></param>
		/// <param name="gameService"></param>
		/// <param name="userSettings"></param>
		/// <param name="gameSession"></param>
		/// <param name="dispatcher"></param>
		/// <param name="uiFactory"></param>
		public VideoSlot8(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
			: base(game, 8, gameService, userSettings, gameSession, dispatcher, uiFactory)
		{
			m_isBigBorder = true;
		}

		#region overriden methods

		protected override ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
		{
			return new Slot8(game, commonContentManager, _dispatcher);
		}

		protected override void FixSlotPositionForIpad(ZALVETIA.Machines.VideoSlot.VideoSlot.Slot slot)
		{
		}

		protected override int ScatterIconId => 1;

		/// <summary>
		/// Custom scatter starting.
		/// </summary>
		/// <param name="action"></param>
		protected override void OnStartScatterProcessing(IScattterAction action)
		{
			// Loads the scatter sound package and starts looping background music before the base
			// scatter processing runs.
			var pack = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/scatter/sounds");
			m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.SceneMusic, pack);
			m_scatterSoundManager.Play("bg_music", true);

			base.OnStartScatterProcessing(action);

			var machine = m_scene.FindById<SceneObject>("machine.sprite");
			m_currentDrawOrder = machine.DrawOrder;
			m_currentColor = machine.TransformModel.Color;
			// Alpha 200 leaves the sprite partly transparent, and draw order 40 replaces its saved
			// order until ScatterFinished.
			machine.TransformModel.Color = new Color(m_currentColor.R, m_currentColor.G, m_currentColor.B, (byte)200);
			machine.DrawOrder = 40;

			isScatterStarted = true;
		}

		protected override void OnSelectScatterSlot(int selected)
		{
			m_scatterSoundManager.Stop("bg_music");
		}

		protected override void OnChooseAnimationStarted()
		{
			// Null-conditional, because the sound manager is only created in
			// OnStartScatterProcessing.
			m_scatterSoundManager?.Play("item", false);
		}

		protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
		{
			base.ScatterFinished(sender, e);
			// Restores the values saved in OnStartScatterProcessing, so that method must have run
			// first.
			var machine = m_scene.FindById<SceneObject>("machine.sprite");
			machine.TransformModel.Color = m_currentColor;
			machine.DrawOrder = m_currentDrawOrder;
		}

		#region Private logic

		protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
		{
			if (videoSlotPluginState == VideoSlotPluginState.Spin
				&& isScatterStarted)
			{
				isScatterStarted = false;
			}

			// Entering FreeSpin from any state but Spin always goes through Respin, which falls
			// back to plain base entry when nothing new was won.
			if (videoSlotPluginState == VideoSlotPluginState.FreeSpin && m_currentState != VideoSlotPluginState.Spin)
			{
				Respin(videoSlotPluginState);
			}
			else
			{
				// Returning here also skips updating m_currentState and the reset below.
				if (m_spinResult == null)
				{
					return;
				}

				// For example, if 10 spins were announced and totalFreeSpins is now 15, Respin
				// shows a popup for 5.
				if (currentSessionSpinCount > 0 && m_spinResult.totalFreeSpins > currentSessionSpinCount)
				{
					Respin(videoSlotPluginState);
				}
				else
				{
					// The first result of a session records its total without a popup.
					if (currentSessionSpinCount == DEFAULT_CURRENTSESSIONSPINCOUNT)
					{
						currentSessionSpinCount = m_spinResult.totalFreeSpins;
					}

					base.OnEnterState(videoSlotPluginState);
				}
			}
			m_currentState = videoSlotPluginState;

			// Resetting to 0 rather than -1 stops the recording step above, so non-FreeSpin
			// entries go straight to the base until Respin records a new total.
			if (m_spinResult.freeSpins == 0)
			{
				currentSessionSpinCount = 0;
			}
		}

		private void Respin(VideoSlotPluginState videoSlotPluginState)
		{
			// Max turns the -1 marker into 0, so a total of 8 with nothing recorded shows 8.
			var maySpinsCount = m_spinResult.totalFreeSpins - System.Math.Max(currentSessionSpinCount, 0);
			if (maySpinsCount > 0)
			{
				var builder = new SceneBuilder();
				var popupScene = builder.BuildScene(m_game, m_contentManager, m_contentManager.Load<SceneResource>("slot/popups/respins/scene.object"));

				popupScene.CenterScene(m_game);

				popupScene.FixSlotCoordinateSystemPosition();

				Scene.AddChild(popupScene);

				var text = popupScene.FindById<BitmapTextSceneObject>("freespins.text");
				text.TextRenderer.Text = maySpinsCount.ToString();
				// Recorded before the popup plays, so a later entry does not announce the same
				// spins again.
				currentSessionSpinCount = m_spinResult.totalFreeSpins;

				// Paths to the popup animation files come from the VideoSlots configuration
				// section, and only the first animation in each file is used.
				string beforePopupAnimationAppearFile = TouchableSlot.Configuration.GetValue((ConfigurationSectionType.VideoSlots), "beforePopupAnimationAppear");
				Animation[] animationsAppear = m_contentManager.Load<Animation[]>(beforePopupAnimationAppearFile);
				var animationAppear = animationsAppear.First();

				string beforePopupAnimationHideFile = TouchableSlot.Configuration.GetValue((ConfigurationSectionType.VideoSlots), "beforePopupAnimationHide");
				Animation[] animationsHide = m_contentManager.Load<Animation[]>(beforePopupAnimationHideFile);
				var animationHide = animationsHide.First();


				var appearAction = popupScene.BuildAction(animationAppear, m_actionBuilder, m_scene.Game);
				appearAction.Beginning += () => popupScene.SetVisibility(true);
				var hideAction = popupScene.BuildAction(animationHide, m_actionBuilder, m_scene.Game);
				hideAction.Beginning += () => popupScene.SetVisibility(true);

				// Done removes the popup and only then calls base.OnEnterState, so state entry is
				// delayed until both animations end.
				m_respinPopupAction = new SequenceInterval(appearAction, hideAction);
				m_respinPopupAction.Done += () => { Scene.RemoveChild(popupScene); base.OnEnterState(videoSlotPluginState); };

				m_tooltipActivator = new ActionActivator(m_game.FramePulse, null);
				m_tooltipActivator.Action = m_respinPopupAction;
				m_tooltipActivator.Start();
			}
			else
			{
				base.OnEnterState(videoSlotPluginState);
			}
		}

		protected override string GetScatterInfoText()
		{
			return "PICK A SCATTER FOR COINS";
		}

		#endregion

		public override void Destroy()
		{
			// The popup sequence is stopped only if its activator was started.
			if (m_tooltipActivator != null && m_tooltipActivator.Started)
			{
				m_tooltipActivator.Stop();
			}
			base.Destroy();
		}

		#endregion
	}
}
