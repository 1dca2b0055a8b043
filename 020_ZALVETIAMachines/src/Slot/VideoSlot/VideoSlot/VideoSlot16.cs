/*
 * Runs machine 16 as a plain video slot plugin that changes only its iPad placement; slot creation
 * and all game flow come from the base class.
 */
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Resource;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders;
using Evtero.Scene.V2;
using Slots;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Minigame.MiniGame14;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    /// <summary>
    /// Custom implementation of video slot 16.
    /// </summary>
    public class VideoSlot16 : VideoSlotPlugin
    {
        #region [  .ctor  ]

        /// <summary>
        /// Passes 16 as the machine number to the base constructor.
        /// </summary>
        public VideoSlot16(
            SlotsGame game,
            IGameService gameService,
            UserSettings userSettings,
            GameSession gameSession,
            IDispatcher dispatcher,
            IUiControlFactory uiFactory)
            : base(
              game,
              16,
              gameService,
              userSettings,
              gameSession,
              dispatcher,
              uiFactory)
        { }
        #endregion

        #region VideoSlotPlugin implementation
        /// <summary>
        /// Adds 6 to the Y position of the slot scene and keeps X; a slot without a scene is left
        /// alone.
        /// </summary>
        protected override void FixSlotPositionForIpad(Machines.VideoSlot.VideoSlot.Slot slot)
        {
            if (slot.Scene != null)
                slot.Scene.TransformModel.Position = new Vector2D(slot.Scene.TransformModel.Position.X, slot.Scene.TransformModel.Position.Y + 6.0f);
        }

        #endregion
    }
}
