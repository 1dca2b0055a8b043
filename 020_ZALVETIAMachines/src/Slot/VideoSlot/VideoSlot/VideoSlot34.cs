/*
 * During free spins, sets how many times the scatter line animates before the base stop handling
 * runs.
 */
using System.Linq;
using Evtero.Input;
using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot;
using Evtero.Resource.Scene.V1;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Slots.Common;
using Slots.Common.Plugin;
using Evtero.Scene.V1.Widgets;
using Evtero.Events;
using Slots.Common.Utils;
using Slots.Common.DeviceInfo;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Sound;
using Evtero.Scene.V2;
using Evtero.Components;
using Evtero.Content;
using ZALVETIA.Machines.Shared;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Machines;
using Slots.Common.Screen;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
  public class VideoSlot34 : VideoSlotPlugin
  {
    public VideoSlot34(SlotsGame game,
                       IGameService gameService,
                       UserSettings userSettings,
                       GameSession gameSession,
                       IDispatcher dispatcher,
                       IUiControlFactory uiFactory) : base(game, 34, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
    {
    }

    protected override void OnSlotStopped()
    {
      var spinResult = m_spinResult;

      if (IsFreeSpins(spinResult) && spinResult.winLines != null)
      {
        // One cycle when any non-scatter line won; two when every win line is a scatter.
        m_slot.ScatterLineAnimationCycles = spinResult.winLines.Any(p => !p.scatter) ? 1 : 2;
      }

      base.OnSlotStopped();
    }
  }
}
