/*
 * Sets up slot 23. The scatter icon id is 13, and the "freespins_blur" object is hidden after
 * creation. A scatter sound plays when the slot's scatter animation starts. After the scatter
 * result, a formula line on the popup shows the win as a multiplier times a base amount, with the
 * multiplier chosen from the number of possible wins. A background sound plays during the result
 * and is stopped when the popup is removed. Either way, the slot then moves to Idle.
 */
using System;
using Evtero;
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
	public class VideoSlot23 : ZALVETIA.Machines.VideoSlot.VideoSlot.SelectableVideoSlot
	{
		private Slot23 Slot23 { get { return (Slot23)m_slot; } }

		public VideoSlot23(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
			: base(game, 23, gameService, userSettings, gameSession, dispatcher, uiFactory, false)
		{}

		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			base.Create(game, commonContentManager);

		    m_scatterObj = Scene.FindById<SceneObject>("freespins_blur");
            Utils.SetVisibility(m_scatterObj, false);
		}

		protected override int ScatterIconId
		{
			get
			{
				return 13;
			}
		}

		protected override ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
		{
			// These handlers are attached as the slot is created and removed in Destroy.
			Slot23 slot = new Slot23(game, commonContentManager, _dispatcher);
			slot.ScatterAnimationStarted += OnScatterAnimationStarted;
			slot.ScatterAnimationFinished += OnScatterAnimationFinished;

			return slot;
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

		protected override bool NeedsScatterInfoBorder()
		{
			return false;
		}

		protected override string GetScatterInfoText()
		{
			return "";
		}

		public override void Pause(bool pause)
		{
			base.Pause(pause);

		    if (m_slot != null)
		    {
		        Slot23.Pause(pause);
		    }
		}

        protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
        {
            base.ScatterFinished(sender, e);

            BitmapTextSceneObject formulaText = m_popupScene.FindById<BitmapTextSceneObject>("formula_text");

            // Stays 0 when possibleWins is null or its count is anything other than 3, 4 or 5. A
            // zero multiplier hides the formula, which also keeps the division below from using
            // zero.
            int multiplicator = 0;
            if (e.Response.possibleWins != null)
            {
                // Counts of 3, 4 and 5 give multipliers of 6, 12 and 18.
                switch (e.Response.possibleWins.Count)
                {
                    case 3:
                        multiplicator = 3 * 2;
                        break;

                    case 4:
                        multiplicator = 4 * 3;
                        break;

                    case 5:
                        multiplicator = 18;
                        break;
                }
            }

            if (multiplicator == 0)
            {
                Utils.SetVisibility(formulaText, false);
            }
            else
            {
                // For example, a win of 1200 with 4 possible wins uses 12 and a base of 1200/12 =
                // 100, formatted as "1200 = 12 x 100" through StringFormater.
                formulaText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(e.WinAmount) + " = " + multiplicator + " x " + StringFormater.StringSeparatedByCommaFromNumber(e.WinAmount/multiplicator);
            }

            if (m_soundManager != null)
            {
                m_soundManager.PlayStreamedSound("free_spins_result_bg", true);
            }
        }

        protected override void OnScatterPopupRemoved()
        {
            // Both branches end in Idle; the only difference is that the background sound is
            // stopped first when a sound manager exists.
            if (m_soundManager != null)
            {
                m_soundManager.StopStreamedSound("free_spins_result_bg");
                SwitchToStatePending(VideoSlotPluginState.Idle);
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
		        // Uses PlaySound rather than a streamed sound, unlike slot 22.
		        m_soundManager.PlaySound("scatter_icon");
		    }
		}

		private void OnScatterAnimationFinished()
		{
		}

		public override void Destroy()
		{
			if (m_slot != null)
			{
				Slot23.ScatterAnimationStarted -= OnScatterAnimationStarted;
				Slot23.ScatterAnimationFinished -= OnScatterAnimationFinished;
			}

			base.Destroy();
		}
	}
}
