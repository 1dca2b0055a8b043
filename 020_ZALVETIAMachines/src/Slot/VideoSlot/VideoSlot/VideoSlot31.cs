/*
 * Runs machine 31. It always hides the line display when updating max lines, always dims the
 * free-spin intro, and alternates between two reel-spin sounds. The stop button makes no sound,
 * and on iPad the slot scene is moved down by 38 units.
 */
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Content;
using Evtero.Input;
using Evtero.Resource.Scene.V1;
using ZALVETIA.Machines.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin;
using Evtero.Scene.V1.Widgets;
using Evtero.Events;
using Slots.Common.DeviceInfo;
using Evtero.Scene.V2;
using Evtero.Components;
using Slots.Common.Utils;
using Slots.Common.Helpers;
using Slots.Common.API.Model.Machine;
using Slots.Common.Screen;
using Slots.Common.Network.ApiRequests;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
  using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;
  public class VideoSlot31 : VideoSlotPlugin
  {
    public VideoSlot31(SlotsGame game,
                       IGameService gameService,
                       UserSettings userSettings,
                       GameSession gameSession,
                       IDispatcher dispatcher,
                       IUiControlFactory uiFactory) : base(game, 31, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
    {
    }

    protected override void UpdateMaxLines(bool showLines = true)
    {
      // The caller's showLines is ignored; false is always passed.
      base.UpdateMaxLines(false);
    }

    protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
    {
      return new Slot31(game, commonContentManager, _dispatcher);
    }

    protected override void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed = false, string nameState = null)
    {
      // Always dimmed; the caller's isDimmed and nameState are not passed on.
      base.ShowFreeSpinIntroPopup(action, true);
    }

    protected override void PlaySpinSpund()
    {
      // The counter alternates the sounds: 0 plays "reels_spin_02a", 1 plays "reels_spin_02b", 2
      // plays "reels_spin_02a" again.
      m_soundManager.PlayStreamedSound(SpinSounds[spinCounter % 2], true);
      ++spinCounter;
    }

    /// <summary>
    /// Empty so that pressing stop plays no sound.
    /// </summary>
    protected override void PlayStopPressedSound()
    {
    }

    protected override void FixSlotPositionForIpad(Slot slot)
    {
      // Only adds 38 to Y when the slot has a scene.
      if (slot.Scene != null)
      {
        slot.Scene.TransformModel.Position = new Vector2D(slot.Scene.TransformModel.Position.X, slot.Scene.TransformModel.Position.Y + 38);
      }
    }

    private int spinCounter;
    private readonly string[] SpinSounds = { "reels_spin_02a", "reels_spin_02b" };
  }
}
