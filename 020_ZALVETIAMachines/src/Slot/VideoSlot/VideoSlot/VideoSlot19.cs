/*
 * Plays a one-shot full-screen video over the slot when it starts, disabling controls while it
 * plays and removing it afterwards; once it is gone, controls come back on unless a popup is
 * visible. AddFullScreenVideo builds a hidden container holding a fade object and the video, adds
 * a popup event filter to the footer, and shows the container only when playback starts.
 * RemoveFullScreenVideo tears down the filter, container and video together. It runs when the
 * start video ends, when the free-spin video action ends, and from Destroy. The free-spin intro
 * builds a clouds scene and enters its "clouds" state. When that state's enter action is done, it
 * removes the clouds and runs a fresh video alongside the slot's icon change. The scatter action
 * finishes when that combined action is done.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.AudioPlayers;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Events.Filters;
using Evtero.Ext.Scene;
using Evtero.Fsm;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Scene.V3;
using Evtero.Video;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.Utils;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	public class VideoSlot19 : ZALVETIA.Machines.VideoSlot.VideoSlot.SelectableVideoSlot
	{
		/// <summary>
		/// Recreated by each AddFullScreenVideo call and nulled by RemoveFullScreenVideo, so it is
		/// null whenever no video is set up.
		/// </summary>
		private VideoSceneObject m_fullScreenVideo;
		/// <summary>
		/// Runs the combined free-spin video and icon-change action; it is started from the clouds
		/// state's enter action.
		/// </summary>
		private ActionActivator m_actionActivator;
		private SceneObject m_sceneObjectContainer;
		/// <summary>
		/// Clouds scene for the free-spin intro; it is cleared either when the clouds state
		/// finishes entering or in Destroy.
		/// </summary>
		private SceneObject m_sceneClouds;
		private PopupEventFilter m_eventFilterScene;
		
		public VideoSlot19(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
			: base(game, 19, gameService, userSettings, gameSession, dispatcher, uiFactory, false)
		{ }
		
		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			base.Create(game, commonContentManager);

			AddFullScreenVideo();

			// This handler is attached only to the video created at start-up. The free-spin video
			// built later is cleaned up through the VideoAction's Done instead.
			m_fullScreenVideo.VideoPlayer.Done += () =>
			                                      {
			                                      	RemoveFullScreenVideo();

			                                      	// While a popup is showing, controls stay disabled
			                                      	// here. EnableContrlsAfterClosePopup turns them back
			                                      	// on when the popup closes.
			                                      	if (!m_isPopupVisible)
			                                      	{
			                                      		EnableControls(true);
			                                      	}
			                                      };
		}

		protected override void FixSlotPositionForIpad(ZALVETIA.Machines.VideoSlot.VideoSlot.Slot slot)
		{
			if (slot.Scene != null)
			{
				// Moves the slot scene down by one unit and keeps its X unchanged.
				slot.Scene.TransformModel.Position = new Evtero.Vector2D(slot.Scene.TransformModel.Position.X, slot.Scene.TransformModel.Position.Y + 1);
			}
		}

		private void AddFullScreenVideo()
		{
			m_sceneObjectContainer = new SceneObject(m_game);
			m_sceneObjectContainer.RenderStates.BlendState = m_game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
			m_sceneObjectContainer.Size = new Size(Utils.CoordinateSystem.Width, Utils.CoordinateSystem.Height);
			m_sceneObjectContainer.TransformModel.Position = new Vector2D(Utils.CoordinateSystem.Left, Utils.CoordinateSystem.Top);
			m_sceneObjectContainer.DrawOrder = 1000;
			Utils.FixSlotCoordinateSystemPosition(m_sceneObjectContainer);

			m_fullScreenVideo = new VideoSceneObject(m_game, m_contentManager);
			m_fullScreenVideo.VideoName = "slot/wolf.bik";
			m_fullScreenVideo.Initialize();
			m_fullScreenVideo.VideoPlayer.Loop = false;
			// The video takes its frame size and is centred in the container. For example, a
			// 1024x768 container and an 800x600 frame give (1024-800)/2 = 112 and (768-600)/2 =
			// 84.
			Size videoSize = new Size((int)m_fullScreenVideo.VideoPlayer.VideoDescription.FrameWidth, (int)m_fullScreenVideo.VideoPlayer.VideoDescription.FrameHeight);
			m_fullScreenVideo.Size = videoSize;
			m_fullScreenVideo.TransformModel.Position = new Vector2D((m_sceneObjectContainer.Size.Width - m_fullScreenVideo.Size.Width) / 2, (m_sceneObjectContainer.Size.Height - m_fullScreenVideo.Size.Height) / 2);

			// The container stays hidden, as set below, until playback actually begins. Showing it
			// and disabling controls both happen at that moment.
			m_fullScreenVideo.VideoPlayer.Started += () =>
			{
				Utils.SetVisibility(m_sceneObjectContainer, true);
				EnableControls(false);
			};
			FadeSceneObject fadeSceneObject = new FadeSceneObject(m_game, 0.5f);
			m_sceneObjectContainer.AddChild(fadeSceneObject);
			m_sceneObjectContainer.AddChild(m_fullScreenVideo);
			
			// The filter is bound to the video container and sits on the footer's root component.
			// RemoveFullScreenVideo takes it off again before the container is disposed.
			m_eventFilterScene = new PopupEventFilter(m_sceneObjectContainer);
			m_footer.SlotFooter.RootComponent.EventFilters.Add(m_eventFilterScene);

			Utils.SetVisibility(m_sceneObjectContainer, false);
			Scene.AddChild(m_sceneObjectContainer);
		}

		public override void Start()
		{
			base.Start();
			// The video is null here if it has already been removed, so start-up playback is
			// skipped.
			if (m_fullScreenVideo != null)
			{
				m_fullScreenVideo.VideoPlayer.Start(0);
			}
		}

		protected override int ScatterIconId
		{
			get
			{
				return 1;
			}
		}

		protected override void OnStartScatterProcessing(IScattterAction action)
		{
			// Loads scatter sounds from the "slot/scatter/sounds" folder of the game's common
			// package zip. The manager is assigned before the base scatter processing runs.
			PackageInfo packageInfo = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/scatter/sounds");
			m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.Free, packageInfo);

            base.OnStartScatterProcessing(action);
		}

		protected override bool NeedsScatterInfoBorder()
		{
			return false;
		}

		protected override string GetScatterInfoText()
		{
			return "";
		}

		protected override ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
		{
			return new Slot19(game, commonContentManager, _dispatcher);
		}

		public override void Destroy()
		{
			// The activator is stopped first, so the running video and icon-change action ends
			// before the clouds and video objects are removed.
			if (m_actionActivator != null)
			{
				m_actionActivator.Stop();
				m_actionActivator = null;
			}
			if (m_sceneClouds != null)
			{
				Scene.RemoveChild(m_sceneClouds, ComponentRemoveMode.DisposeOnRemove);
				m_sceneClouds = null;
			}

			RemoveFullScreenVideo();

			base.Destroy();
		}
		
		protected override void EnableContrlsAfterClosePopup()
		{
			// Popups can close after the slot is disposed; nothing is re-enabled then.
			if (IsDisposed) return;

			// Controls stay off while the full-screen video plays; the video's Done handler
			// enables them instead.
			if (m_fullScreenVideo != null && m_fullScreenVideo.VideoPlayer.PlayerState == Evtero.Video.PlayerState.Playing) 
			{
				return;
			}
			
			base.EnableContrlsAfterClosePopup();
		}

		private void RemoveFullScreenVideo()
		{
			// Each step checks its field for null and clears it, so second and later calls do
			// nothing. This matters because the method is reached from the video's Done handler,
			// the VideoAction's Done handler and Destroy.
			if (IsDisposed) return;

			if (m_eventFilterScene != null)
			{
				m_footer.SlotFooter.RootComponent.EventFilters.Remove(m_eventFilterScene);
				m_eventFilterScene = null;
			}

			if (m_sceneObjectContainer != null)
			{
				Scene.RemoveChild(m_sceneObjectContainer, ComponentRemoveMode.DisposeOnRemove);
				m_sceneObjectContainer = null;
			}

			if (m_fullScreenVideo != null)
			{
				m_fullScreenVideo.Dispose();
				m_fullScreenVideo = null;
			}
		}

		protected override void OnSelectScatterSlot(int selected)
		{
			// nothing
		}

		protected override void OnChooseAnimationStarted()
		{
			// nothing
		}

		protected override void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed = false, string nameState = null)
		{
			// Switches the slot to its free-spins background before the intro sequence starts.
			m_slot.FreeSpinsBgVisibility(true);

			SceneBuilder builder = new SceneBuilder(m_game, m_contentManager);
			SceneResource sceneResource = m_contentManager.Load<SceneResource>("slot/scatter/clouds/scene.object");
			// Builds the clouds scene from the "root" object of the loaded resource and aligns it
			// to the top-left of the coordinate system.
			m_sceneClouds = builder.BuildSceneObject<SceneObject>("root", sceneResource);
			m_sceneClouds.TransformModel.Position = new Vector2D(Utils.CoordinateSystem.Left, Utils.CoordinateSystem.Top);
			Utils.FixSlotCoordinateSystemPosition(m_sceneClouds);
			Scene.AddChild(m_sceneClouds);

			SceneObject cloudsStates = m_sceneClouds.FindById<SceneObject>("clouds_states");
			AbstractState cloudsState = cloudsStates.StateMachine.FindStateById<AbstractState>("clouds");

			// Builds a new container and video, replacing whatever the fields held, for use by the
			// VideoAction below.
			AddFullScreenVideo();

			AbstractIntervalAction videoAction = new VideoAction(m_fullScreenVideo.VideoPlayer);
			videoAction.Done += RemoveFullScreenVideo;

			videoAction.Beginning += delegate { m_soundManager.PlaySound("start_slot"); };
			// The video and the slot's icon change run side by side. The scatter action is
			// finished only from the combined action's Done.
			AbstractIntervalAction intervalAction = new ParallelInterval(videoAction, ((Slot19)m_slot).ChangeIcons());
			intervalAction.Done += () => action.Finish();
			m_actionActivator = new ActionActivator(m_game.FramePulse, intervalAction);

			cloudsState.EnterAction.Done += delegate
			                                {
			                                	// The clouds state can finish entering after the
			                                	// slot is torn down; that case is ignored.
			                                	if (IsDisposed) return;
			                                    if (Scene.IsInitialized)
			                                    {
			                                        Scene.RemoveChild(m_sceneClouds, ComponentRemoveMode.DisposeOnRemove);
			                                        // Clearing the field stops Destroy from removing the
			                                        // clouds a second time.
			                                        m_sceneClouds = null;
			                                        m_actionActivator.Start();
			                                    }
			                                };

			// Sending the state's own id enters the "clouds" state. The Done handler is attached
			// above so it is already in place when the enter action completes.
			cloudsStates.StateMachine.SendEvent(new ParamEvent<string>(cloudsState.Id));
		}
	}
}
