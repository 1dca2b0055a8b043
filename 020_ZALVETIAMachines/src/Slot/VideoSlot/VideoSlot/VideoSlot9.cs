/*
 * A plain video slot for machine 9 that passes 9 to the VideoSlotPlugin base. It overrides only
 * CreateSlot, which returns a Slot9 built with the game, the shared content manager and the
 * dispatcher.
 */
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene.V2;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	/// <summary>
	/// Video slot machine V9.
	/// </summary>
	public class VideoSlot9 : VideoSlotPlugin
	{
		#region constructors

		public VideoSlot9(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
			: base(game, 9, gameService, userSettings, gameSession, dispatcher, uiFactory)
		{
		}


		#endregion

		protected override ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
		{
			return new Slot9(game, commonContentManager, _dispatcher);
		}
	}
}
