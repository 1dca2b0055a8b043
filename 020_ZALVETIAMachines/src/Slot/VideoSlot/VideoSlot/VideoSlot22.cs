/*
 * Sets up slot 22. The scatter icon id is 5, and icon ids 1 and 5 swap places when icon URIs are
 * looked up. The "freespins_blur" object is hidden after creation. Slot22 scatter-animation events
 * play a scatter sound. The free-spins result plays a background sound, and removing the scatter
 * popup stops it and plays "scatter_end". The slot moves to Idle after that sound ends, or right
 * away when no player is returned.
 */
using System;
using Evtero;
using Evtero.AudioPlayers;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.VideoSlot;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	public class VideoSlot22 : ZALVETIA.Machines.VideoSlot.VideoSlot.SelectableVideoSlot
	{
		private Slot22 Slot22 { get { return (Slot22)m_slot; } }

		private SceneObject m_freeSpinsPopupScene;

		public VideoSlot22(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
			: base(game, 22, gameService, userSettings, gameSession, dispatcher, uiFactory, false)
		{}

		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			base.Create(game, commonContentManager);

		    // The blur object is stored in m_scatterObj and starts hidden.
		    m_scatterObj = Scene.FindById<SceneObject>("freespins_blur");
            Utils.SetVisibility(m_scatterObj, false);
		}

		protected override int ScatterIconId
		{
			get
			{
				return 5;
			}
		}

		protected override ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
		{
			Slot22 slot = new Slot22(game, commonContentManager, _dispatcher);
			// These handlers are attached as the slot is created and removed in Destroy.
			slot.ScatterAnimationStarted += OnScatterAnimationStarted;
			slot.ScatterAnimationFinished += OnScatterAnimationFinished;

			return slot;
		}

		protected override bool NeedsScatterInfoBorder()
		{
			return false;
		}

		protected override string GetScatterInfoText()
		{
			return "";
		}

		protected override void OnSelectScatterSlot(int selected)
		{
		}

		protected override void OnChooseAnimationStarted()
		{
		}

		protected override void OnStartScatterProcessing(IScattterAction action)
		{
            PackageInfo packageInfo = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/sounds");
            m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.Free, packageInfo);

			base.OnStartScatterProcessing(action);
		}

		public override void Pause(bool pause)
		{
			base.Pause(pause);

		    if (m_slot != null)
		    {
		        Slot22.Pause(pause);
		    }
		}

        protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
        {
            base.ScatterFinished(sender, e);

            if (m_soundManager != null)
            {
                m_soundManager.PlayStreamedSound("free_spins_result_bg", true);
            }
        }

        protected override void OnScatterPopupRemoved()
        {
            if (m_soundManager != null)
            {
                m_soundManager.StopStreamedSound("free_spins_result_bg");
                // Going to Idle waits for "scatter_end" to finish. When no player comes back, Idle
                // is entered at once so the state still advances.
                var tempPlayer = m_soundManager.PlayStreamedSound("scatter_end");
                if (tempPlayer != null)
                {
                    tempPlayer.PlayingFinished += () => SwitchToStatePending(VideoSlotPluginState.Idle);
                }
                else
                {
                    SwitchToStatePending(VideoSlotPluginState.Idle);
                }
            }
            else
            {
                SwitchToStatePending(VideoSlotPluginState.Idle);
            }
        }
		
		private void OnScatterAnimationStarted()
		{
		    if (m_soundManager != null)
		    {
		        m_soundManager.PlayStreamedSound("scatter_icon");
		    }
		}

		private void OnScatterAnimationFinished()
		{
		}

		public override Uri GetIconUri(int iconId)
		{
			// Ids 5 and 1 are exchanged and all others pass through: 5 resolves as 1, 1 as 5, and
			// 3 stays 3.
			if (iconId == 5) iconId = 1;
			else if (iconId == 1) iconId = 5;

			return base.GetIconUri(iconId);
		}

		public override void Destroy()
		{
			if (m_freeSpinsPopupScene != null)
			{
				m_freeSpinsPopupScene.Dispose();
			}

			if (m_slot != null)
			{
				// Slot22 is a cast of m_slot, which was checked for null just above.
				Slot22.ScatterAnimationStarted -= OnScatterAnimationStarted;
				Slot22.ScatterAnimationFinished -= OnScatterAnimationFinished;
			}
			
			base.Destroy();
		}
	}
}
