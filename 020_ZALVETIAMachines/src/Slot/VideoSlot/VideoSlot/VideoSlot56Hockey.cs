/*
 * Machine 56 plugin whose only change to the base is the iPad slot position: the slot scene's Y is
 * increased by 22 while X is kept.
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
using Evtero.Tools;
using Evtero.Scene;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.Utils;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	using ZALVETIA.Machines.Content;
	using ZALVETIA.Machines.Shared;
	using Evtero;
	using Evtero.Actions;
	using Evtero.AudioPlayers;
	using Evtero.Content;
    using Evtero.Scene.V2;
    using Evtero.Ext;

    public class VideoSlot56Hockey : VideoSlotPlugin
	{
		public VideoSlot56Hockey(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory) : base(game, 56, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
        {
        }

		protected override void FixSlotPositionForIpad(global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot slot)
		{
			// Does nothing when the slot has no scene yet.
			if (slot.Scene != null)
			{
				// Adds 22 to the current Y rather than setting a fixed value, so each call moves
				// the scene by another 22.
				slot.Scene.TransformModel.Position = new Vector2D(slot.Scene.TransformModel.Position.X, slot.Scene.TransformModel.Position.Y + 22);
			}
		}
	}
}
