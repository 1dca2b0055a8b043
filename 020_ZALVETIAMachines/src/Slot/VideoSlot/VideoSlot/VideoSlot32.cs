/*
 * Runs machine 32. It always dims the free-spin intro, and on iPad it adds 30 to the slot scene's
 * Y position.
 */
using Evtero.Input;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero.Resource.Scene.V1;
using Evtero.Content;
using Slots.Common;
using Slots.Common.Plugin;
using Evtero.Scene.V1.Widgets;
using Evtero.Events;
using Slots.Common.DeviceInfo;
using ZALVETIA.Machines.Sound;
using Evtero.Scene.V2;
using Evtero.Components;
using Slots.Common.Utils;
using ZALVETIA.Machines.Shared;
using Evtero;
using Slots.Common.Screen;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
  using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;
  public class VideoSlot32 : VideoSlotPlugin
  {
    public VideoSlot32(SlotsGame game,
                       IGameService gameService,
                       UserSettings userSettings,
                       GameSession gameSession,
                       IDispatcher dispatcher,
                       IUiControlFactory uiFactory) : base(game, 32, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
    {
    }

    protected override void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed = false, string nameState = null)
    {
      // Always dimmed; the caller's isDimmed and nameState are not passed on.
      base.ShowFreeSpinIntroPopup(action, true);
    }

    protected override void FixSlotPositionForIpad(Slot slot)
    {
      // The shift is skipped when the slot has no scene.
      if (slot.Scene != null)
      {
        slot.Scene.TransformModel.Position = new Vector2D(slot.Scene.TransformModel.Position.X, slot.Scene.TransformModel.Position.Y + 30);
      }
    }
  }
}
