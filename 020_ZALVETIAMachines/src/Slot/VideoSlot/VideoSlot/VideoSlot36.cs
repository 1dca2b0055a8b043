/*
 * Runs machine 36 with its own slot. Scatters only show an undimmed free-spin intro for free spins
 * won without a scatter; all others finish at once. The stop button is silent.
 */
using Evtero.Input;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot;
using Evtero.Resource.Scene.V1;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin;
using Evtero.Scene.V1.Widgets;
using Evtero.Events;
using Slots.Common.Utils;
using Slots.Common.DeviceInfo;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Sound;
using Evtero.Content;
using Evtero.Scene.V2;
using Evtero.Components;
using ZALVETIA.Machines.Shared;
using Slots.Common.Screen;

// ReSharper disable once CheckNamespace

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
  using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;
  public class VideoSlot36 : VideoSlotPlugin
  {
    public VideoSlot36(SlotsGame game,
                       IGameService gameService,
                       UserSettings userSettings,
                       GameSession gameSession,
                       IDispatcher dispatcher,
                       IUiControlFactory uiFactory) : base(game, 36, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
    {
    }

    protected override void OnStartScatter(IScattterAction action)
    {
      // "freespins" when the total equals the current spins, as on a first award, otherwise
      // "freespins_add".
      if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
      {
        string nameState = this.m_spinResult.totalFreeSpins == this.m_spinResult.freeSpins ? "freespins" : "freespins_add";
        ShowFreeSpinIntroPopup(action, false, nameState);
      }
      else
      {
        // Any other scatter action ends at once, with no scatter sequence.
        action.Finish();
      }
    }

    protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
    {
      return new Slot36(game, commonContentManager, _dispatcher);
    }

    /// <summary>
    /// Empty so that pressing stop plays no sound.
    /// </summary>
    protected override void PlayStopPressedSound()
    {
    }
  }
}
