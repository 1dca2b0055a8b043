/*
 * Runs machine 33. It shows free-spin intros only for free spins won without a scatter, alternates
 * two reel-spin sounds, and makes the free-spins counter show newly added spins. _totalLastTime
 * holds the last total shown. It is seeded in Init, updated by GetFreeSpinsCounter and reset when
 * free spins end. Win-line animations lower the free-spins music while new spins are still
 * unshown.
 */
using System.Collections.Generic;
using Evtero.Input;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero.Resource.Scene.V1;
using Evtero.Content;
using Slots.Common;
using Slots.Common.Plugin;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using Evtero.Scene.V1.Widgets;
using Evtero.Events;
using Slots.Common.DeviceInfo;
using ZALVETIA.Machines.Sound;
using Evtero.Components;
using Slots.Common.Utils;
using ZALVETIA.Machines.Shared;
using Evtero;
using ZALVETIA.Machines.VideoSlot;
using Evtero.AudioPlayers;
using Slots.Common.Screen;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
  using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;
  public class VideoSlot33 : VideoSlotPlugin
  {
    public VideoSlot33(SlotsGame game,
                       IGameService gameService,
                       UserSettings userSettings,
                       GameSession gameSession,
                       IDispatcher dispatcher,
                       IUiControlFactory uiFactory) : base(game, 33, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
    {
    }

    protected override void OnStartScatter(IScattterAction action)
    {
      // The first award uses "freespins"; a later one, where the total exceeds the current spins,
      // uses "freespins_add". Any other scatter is finished at once.
      if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
      {
        string nameState = this.m_spinResult.totalFreeSpins == this.m_spinResult.freeSpins ? "freespins" : "freespins_add";
        // The line video is stopped before the intro appears.
        action.Line.StopVideo();
        ShowFreeSpinIntroPopup(action, false, nameState);
      }
      else
      {
        action.Finish();
      }
    }

    protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
    {
      if (videoSlotPluginState == VideoSlotPluginState.Spin)
      {
        m_soundManager.PlayStreamedSound(GetReelsSpinSoundName(), true);
        // Flipped after each spin, so spins alternate between "reels_spin_1" and "reels_spin_2".
        _isFirstSound = !_isFirstSound;
      }
      base.OnEnterState(videoSlotPluginState);
    }

    protected override void OnFreeSpinsFinished()
    {
      base.OnFreeSpinsFinished();
      _totalLastTime = 0;
    }

    protected override void Init(StartGameResponse config)
    {
      base.Init(config);
      // Seeded from the restored total, so the first counter read shows that total rather than
      // treating it as new.
      _totalLastTime = m_spinResult.totalFreeSpins;
    }

    protected override string GetFreeSpinsCounter()
    {
      // Shows the increase once, e.g. last 10 and now 15 returns "5". The next call returns "15".
      if (_totalLastTime != m_spinResult.totalFreeSpins)
      {
        var delta = m_spinResult.totalFreeSpins - _totalLastTime;
        _totalLastTime = m_spinResult.totalFreeSpins;
        return delta.ToString();
      }
      return _totalLastTime.ToString();
    }

    private string GetReelsSpinSoundName()
    {
      return _isFirstSound ? "reels_spin_1" : "reels_spin_2";
    }

    protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels, bool isExpandingWild)
    {
      // The music drops to half volume while an awarded change is not yet shown in the counter.
      if (_totalLastTime != m_spinResult.totalFreeSpins && m_freeSpinsSound != null)
        m_freeSpinsSound.Volume = 0.5f;
      base.OnWinLineAnimationStarted(icons, resultWinLineIcons, viewReels, isExpandingWild);
    }

    protected override void OnWinLineAnimationStoped(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels)
    {
      base.OnWinLineAnimationStoped(icons, resultWinLineIcons, viewReels);
      // Back to full volume after every line animation.
      if (m_freeSpinsSound != null)
        m_freeSpinsSound.Volume = 1f;
    }

    protected override void FixSlotPositionForIpad(Slot slot)
    {
      if (slot.Scene != null)
      {
        slot.Scene.TransformModel.Position = new Vector2D(slot.Scene.TransformModel.Position.X, slot.Scene.TransformModel.Position.Y + 38);
      }
    }

    private double _totalLastTime = 0;
    private bool _isFirstSound = true;
  }
}
