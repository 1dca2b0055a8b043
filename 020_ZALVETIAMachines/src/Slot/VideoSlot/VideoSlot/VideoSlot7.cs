using ZALVETIA.Machines.Config;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.PluginComponents.Slots;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Atlas;
using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.Assets;
using ZALVETIA.Machines.Slots.Slot7;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.Utils;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot.Assets;
using Slots.Common;
using Evtero.Actions;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Core;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Parsers;
using Evtero.Renderer;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Effect.Light;
using Evtero.Core.Animations;
using Evtero.Tweens;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Content;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.Utils;
using SlotResources;
using ZALVETIA.Machines.Content.Packages;
using Evtero.FontEngine.TextRenderer.Models.RichTextModel.Alignment;
using Evtero.Parsers.Slot;
using Evtero.Parsers.Slot.Models.Animation;
using Evtero.Parsers.Slot.Models.Scene;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	using ZALVETIA.Machines.Content;
	using ZALVETIA.Machines.Minigame;
	using ZALVETIA.Machines.PluginComponents.Slots;
	using ZALVETIA.Machines.Shared;
	using ZALVETIA.Machines.Shared.Atlas;
	using Evtero.Core;
	using Evtero.Content;
	using Evtero.Scene.V2;
	using Evtero.Ext.Utils;
	using Evtero.Actions;
	using Evtero.Math;
	using Evtero.Renderer;
	using Evtero.Ext;
	using Slots.Common.API.Model.Machine;
	using Evtero.Scene.V2.ParticleEffect;
	using Evtero.Resource.Scene.V2;
	using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot.Assets;
	using ZALVETIA.Machines.Sound;

	/// <summary>
	/// Machine 7 uses custom paylines and keeps the default layout.
	/// </summary>
	public class VideoSlot7 : VideoSlotPlugin
	{

        public VideoSlot7(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory) : base(game, 7, gameService, userSettings, gameSession, dispatcher, uiFactory, false)
        {
		}

        protected override global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
			// Lines come from "slot/lines_config35.json" in place of the default line set.
			return new SlotCustomLines(game, commonContentManager, "slot/lines_config35.json", _dispatcher);
		}

		/// <summary>
		/// Empty on purpose: no iPad offset, so the slot stays where the base layout puts it.
		/// </summary>
		protected override void FixSlotPositionForIpad(global::ZALVETIA.Machines.VideoSlot.VideoSlot.Slot slot)
		{
		}
	}
}
