/*
 * Runs machine 17 on the shared video slot plugin with its own Slot17 and an iPad position offset;
 * all other game flow comes from the base class.
 */
using ZALVETIA.Machines.Minigame.MiniGame14;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Content;
using Slots;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;


namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    /// <summary>
    /// Custom implementation of video slot 17.
    /// </summary>
    public class VideoSlot17 : VideoSlotPlugin
    {
        #region [  .ctor  ]

        /// <summary>
        /// Passes 17 as the machine number to the base constructor.
        /// </summary>
        public VideoSlot17(
            SlotsGame game,
            IGameService gameService,
            UserSettings userSettings,
            GameSession gameSession,
            IDispatcher dispatcher,
            IUiControlFactory uiFactory)
            : base(
              game,
              17,
              gameService,
              userSettings,
              gameSession,
              dispatcher,
              uiFactory)
        { }
        #endregion

        #region VideoSlotPlugin implementation
        /// <summary>
        /// Supplies the Slot17 reel view in place of the base slot, built with the shared content
        /// manager and the dispatcher.
        /// </summary>
        protected override Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot17(game, commonContentManager, _dispatcher);
        }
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
