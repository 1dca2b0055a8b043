/*
 * Runs machine 29, whose slot plays an extra video for an icon. Create subscribes to the slot's
 * video start and finish events. While a video plays, ending free spins is put off into
 * AfterAdditionalVideoAction, and the finish handler runs that action before starting the base
 * line animations. Scatters are skipped during free spins, the free-spin intro is always dimmed,
 * and Destroy unsubscribes before the base teardown.
 */
using System;
using Evtero.Input;

using Evtero.Content;
using Slots.Common;
using Slots.Common.Plugin;
using Evtero.Scene.V1.Widgets;
using Evtero.Events;
using Evtero.Resource.Scene.V1;
using Slots.Common.DeviceInfo;
using Evtero.Events.Filters;
using Evtero.Components;
using Evtero.Scene.V1.Builders.V1;
using Slots.Common.Helpers;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Slots.Common.API.Model.Machine;
using Slots.Common.Network.ApiRequests;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.VideoSlot;
using Evtero.Scene.V2;
using Evtero.AudioPlayers;
using Slots.Common.Screen;
using Slots.Common.Utils;
using XLog;

// ReSharper disable once CheckNamespace

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
  using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;
  public class VideoSlot29 : VideoSlotPlugin
  {
    public VideoSlot29(SlotsGame game,
                       IGameService gameService,
                       UserSettings userSettings,
                       GameSession gameSession,
                       IDispatcher dispatcher,
                       IUiControlFactory uiFactory)
      : base(game, 29, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
    {
    }

    /// <summary>
    /// Typed view of m_slot; the cast holds because CreateSlot returns a Slot29.
    /// </summary>
    private Slot29 Slot
    {
      get { return (Slot29)m_slot; }
    }

    public override void Create(SlotsGame game, IContentManager commonContentManager)
    {
      base.Create(game, commonContentManager);
      Slot.AdditionalVideoStarted += OnAdditionalVideoStarted;
      Slot.AdditionalVideoFinished += OnAdditionalVideoFinished;
    }

    /// <summary>
    /// Plays the streamed sound for the icon with a two-digit id, e.g. icon 7 gives "_i_07".
    /// </summary>
    private void OnAdditionalVideoStarted(int iconId)
    {
      additionalVideoIsPlaying = true;
      var soundName = string.Format("_i_{0:d2}", iconId);
      m_soundManager.PlayStreamedSound(soundName, false);
    }

    /// <summary>
    /// Runs any put-off action first, then starts the base line animations directly, bypassing the
    /// StackVideo check in the override.
    /// </summary>
    private void OnAdditionalVideoFinished()
    {
      additionalVideoIsPlaying = false;
      if (AfterAdditionalVideoAction != null)
      {
        AfterAdditionalVideoAction();
      }

      base.OnLinesAnimationsStarted();
    }

    protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
    {
      return new Slot29(game, commonContentManager, _dispatcher);
    }

    protected override void FixSlotPositionForIpad(Slot slot)
    {
    }

    protected override void OnFreeSpinsStarted()
    {
      base.OnFreeSpinsStarted();

      freeSpinsInProgress = true;
    }

    /// <summary>
    /// While a video plays, this method stores itself as the pending action and returns. The finish
    /// handler calls it again with the flag false, which clears the action and runs the base
    /// teardown.
    /// </summary>
    protected override void OnFreeSpinsFinished()
    {
      freeSpinsInProgress = false;
      if (additionalVideoIsPlaying)
      {
        AfterAdditionalVideoAction = OnFreeSpinsFinished;
      }
      else
      {
        AfterAdditionalVideoAction = null;
        base.OnFreeSpinsFinished();
      }
    }

    /// <summary>
    /// A scatter that lands during free spins is finished at once, with no scatter sequence.
    /// </summary>
    protected override void OnStartScatter(IScattterAction action)
    {
      if (freeSpinsInProgress)
      {
        action.Finish();
        return;
      }

      base.OnStartScatter(action);
    }

    /// <summary>
    /// Always dimmed; the caller's isDimmed and nameState are not passed on.
    /// </summary>
    protected override void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed = false, string nameState = null)
    {
      base.ShowFreeSpinIntroPopup(action, true);
    }

    /// <summary>
    /// When the slot has a StackVideo, the base line animations are not started from here.
    /// </summary>
    protected override void OnLinesAnimationsStarted()
    {
      if (Slot.StackVideo == null)
      {
        base.OnLinesAnimationsStarted();
      }
    }

    public override void Pause(bool pause)
    {
      base.Pause(pause);
      if (m_slot != null)
      {
        m_slot.ActivateLinesAction(!pause);
        Slot.Pause(pause);
      }
    }

    /// <summary>
    /// Must run while m_slot is still set: Slot casts it, and unsubscribing from a null slot would
    /// throw.
    /// </summary>
    public override void Destroy()
    {
      Slot.AdditionalVideoStarted -= OnAdditionalVideoStarted;
      Slot.AdditionalVideoFinished -= OnAdditionalVideoFinished;

      AfterAdditionalVideoAction = null;

      if (m_song != null)
      {
        m_song.Dispose();
        m_song = null;
      }

      base.Destroy();
    }

    private StreamingPlayer m_song;

    private bool freeSpinsInProgress;

    private bool additionalVideoIsPlaying;

    /// <summary>
    /// Callback waiting for the current extra video to finish; null when nothing is pending.
    /// </summary>
    private Action AfterAdditionalVideoAction;
  }
}
