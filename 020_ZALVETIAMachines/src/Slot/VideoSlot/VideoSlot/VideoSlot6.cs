/*
 * Machine 6 plugin built on the selectable scatter game, with scatter icon id 1 and its own slot.
 * Scatter sounds come from a manager created when scatter processing starts. Background music
 * plays during the pick, and an "item" sound plays when a choose animation starts. When the
 * scatter finishes, the music stops and a finish sound plays before the base handler runs.
 */
using System;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Slots.Common;
using Evtero.Actions;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.Utils;
using Evtero.Input;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    using ZALVETIA.Machines.Content;
	using ZALVETIA.Machines.Minigame;
	using ZALVETIA.Machines.Shared;
	using Evtero.Content;
	using Evtero.Scene.V2;
	using Evtero.Ext.Utils;
	using Evtero.Actions;
	using Evtero.Ext;
	using Slots.Common.API.Model.Machine;
	using System;
	using ReelsEngine.V2ToV3Migration;
	using ZALVETIA.Machines.Sound;
	using Evtero.Input;
	using Slots.Common.Plugin;
	using Evtero.Resource.Scene.V2;
	using Slots.Common.Machines;

	public class VideoSlot6 : SelectableVideoSlot
	{
        private const int ICON_ID_SCATTER = 1;

		public VideoSlot6(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
            : base(game, 6, gameService, userSettings, gameSession, dispatcher, uiFactory, false)
        {
        }

		protected override int ScatterIconId
		{
			get
			{
                return VideoSlot6.ICON_ID_SCATTER;
			}
		}

        protected override global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
		{
            return new Slot6(game, commonContentManager, this._dispatcher);
        }

        /// <summary>
        /// The empty override replaces the base iPad adjustment, so no position change is made for
        /// this machine.
        /// </summary>
        protected override void FixSlotPositionForIpad(global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot slot)
        {
        }

		protected override void OnStartScatterProcessing(IScattterAction action)
		{
			// A new sound manager is created each time scatter processing starts, reading from the
			// "slot/scatter/sounds" folder of the game's common package zip.
			this.m_scatterSoundManager = BaseSoundManager.Manager(this.m_game, StateType.BackGround, new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/scatter/sounds"));
			this.m_scatterSoundManager.Play("bg_music");

			base.OnStartScatterProcessing(action);
		}

        protected override void OnSelectScatterSlot(int selected)
        {
        }

		protected override void OnChooseAnimationStarted()
		{
			if (this.m_scatterSoundManager != null)
			{
				this.m_scatterSoundManager.Play("item");
			}
		}

		/// <summary>
		/// Relies on OnStartScatterProcessing having set m_scatterSoundManager earlier in the same
		/// scatter round.
		/// </summary>
		protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
		{
			this.m_scatterSoundManager.Stop("bg_music");
			this.m_scatterSoundManager.Play("scatter_finish");

			base.ScatterFinished(sender, e);
		}

		protected override string GetScatterInfoText()
		{
			return "PICK A SHUTTER";
		}

        /// <summary>
        /// Ids up to the scatter id are shifted by one before being formatted into the pattern with
        /// the sub-game id: icon 0 maps to 1, icon 1 maps to 2, and icon 3 stays 3.
        /// </summary>
        public override Uri GetIconUri(int iconId)
        {
            return new Uri(String.Format(this.m_iconUrlPattern, this.m_subGameId, iconId <= VideoSlot6.ICON_ID_SCATTER ? iconId + 1 : iconId));
        }
    }
}
