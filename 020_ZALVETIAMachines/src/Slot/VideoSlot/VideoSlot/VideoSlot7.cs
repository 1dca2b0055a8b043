/*
 * Machine 7 plugin that uses a slot with custom paylines read from "slot/lines_config35.json" and
 * makes no iPad position change.
 */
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
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.Utils;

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
	using Evtero.Resource.Scene.V2;
	using ZALVETIA.Machines.Sound;

	public class VideoSlot7 : VideoSlotPlugin
	{

        /// <summary>
        /// Passes machine id 7 and false as the last base constructor argument.
        /// </summary>
        public VideoSlot7(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory) : base(game, 7, gameService, userSettings, gameSession, dispatcher, uiFactory, false)
        {
		}

        /// <summary>
        /// Each call returns a new SlotCustomLines instance, configured by the lines file path and
        /// sharing this plugin's dispatcher.
        /// </summary>
        protected override global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
			return new SlotCustomLines(game, commonContentManager, "slot/lines_config35.json", _dispatcher);
		}

		/// <summary>
		/// The empty override replaces the base iPad adjustment, so the slot keeps the position it
		/// was given.
		/// </summary>
		protected override void FixSlotPositionForIpad(global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot slot)
		{
		}
	}
}
