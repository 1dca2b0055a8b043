/*
 * Runs machine 3, which has two scatter paths. A real scatter asks the server for a mini-game
 * result, lets the slot play it, then shows a popup with the summed win; closing the popup
 * finishes the stored scatter action and returns to Idle. Random free spins instead show a respin
 * background for 2.5 seconds, and the free-spins counter shows "?". The popup's lifetime, its
 * event filter and the stored action are shared between OnStartScatter, ScatterFinished and
 * RemovePopupScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.VideoSlot;
using Evtero;
using Evtero.Content;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Input;
using Slots.Common.API.Model.Machine;
using Evtero.Components;
using Evtero.Events;
using Slots.Common.Helpers;
using Evtero.Scene.V2;
using Evtero.Scene.V1;
using Evtero.Events.Filters;
using System.Threading;

using ZALVETIA.Machines.Slot.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.DeviceInfo;
using Evtero.Resource.Scene.V1;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Machines;
using Slots.Common.Screen;
using Slots.Common.API;
using ReelsEngine.V2ToV3Migration;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
  using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;
  public class VideoSlot3 : VideoSlotPlugin
  {
    public VideoSlot3(SlotsGame game,
                      IGameService gameService,
                      UserSettings userSettings,
                      GameSession gameSession,
                      IDispatcher dispatcher,
                      IUiControlFactory uiFactory)
      : base(game, 3, gameService, userSettings, gameSession, dispatcher, uiFactory, false)
    {
      // GetFreeSpinsDescr casts the base result to FreeSpinsDescr3, so the cast throws
      // InvalidCastException if that result is any other type.
      m_freeSpinsDescrReusable = new FreeSpinsDescr3();
    }

    protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
    {
      return new Slot3(game, commonContentManager, _dispatcher);
    }

    /// <summary>
    /// Shows the respin and free-spins backgrounds and starts the welcome sound. After 2500 ms on
    /// the game thread, it hides RespinBg, if the slot still exists, and finishes the action.
    /// </summary>
    private void StartRespins(IScattterAction action)
    {
      Slot3 slot = (Slot3)m_slot;
      slot.RespinBg.Visible = true;
      m_slot.FreeSpinsBgVisibility(true);
      Utils.BuildDelayedAction(() =>
      {
        if (m_slot != null)
        {
          ((Slot3)m_slot).RespinBg.Visible = false;
        }
        action.Finish();
      }, 2500, Game.Platform.GameThreadEnvironment.SynchronizationContext);
      m_soundManager.PlayStreamedSound("free_spins_welcome_screen", false);
    }

    protected override void OnLeaveState(VideoSlotPluginState videoSlotPluginState)
    {
      // Leaving free spins that came from random free spins only hides RespinBg; the base leave
      // logic is skipped for that case.
      if (videoSlotPluginState == VideoSlotPluginState.FreeSpin && m_spinResult.randomFreeSpins)
      {
        Slot3 slot = (Slot3)m_slot;
        slot.RespinBg.Visible = false;
      }
      else
      {
        base.OnLeaveState(videoSlotPluginState);
      }
    }

    /// <summary>
    /// GetFreeSpinsDescr here sets respins for random free spins, and the counter shows "?" for
    /// them.
    /// </summary>
    protected override void UpdateFreeSpins()
    {
      FreeSpinsDescr descr = GetFreeSpinsDescr(m_spinResult);
      FreeSpinsDescr3 descr3 = descr as FreeSpinsDescr3;
      if (descr3 != null && descr3.respins)
      {
        // Respins have no fixed count to show.
        m_footer.SetFreeSpinsCounter("?");
      }
      else
      {
        // For example, a count of 3 shows "3".
        m_footer.SetFreeSpinsCounter("" + descr.count);
      }

      // The background stays only while spins remain.
      m_slot.FreeSpinsBgVisibility(descr.count > 0);
    }

    public override void Pause(bool pause)
    {
      base.Pause(pause);
      if (m_slot != null)
      {
        ((Slot3)m_slot).Pause(pause);
      }
    }

    public override void Destroy()
    {
      // Removes a popup that is still on screen when the plugin is torn down.
      if (m_popupScene != null)
      {
        Scene.RemoveChild(m_popupScene);
        m_popupScene.Dispose();
      }

      base.Destroy();
    }

    protected override void OnReelTouched(int index)
    {
      // Touching reel index 3 makes the next spin request the Respin cheat instead of the base
      // reel-touch handling.
      if (index == 3)
      {
        m_cheatOnNextSpin = ApiRequest.Cheat.Respin;
      }
      else
      {
        base.OnReelTouched(index);
      }
    }

    /// <summary>
    /// Calls slot.OnStartScatter first on every path. A spin with both randomFreeSpins and scatter
    /// takes the respin path.
    /// </summary>
    protected override async void OnStartScatter(IScattterAction action)
    {
      Slot3 slot = (Slot3)m_slot;
      slot.OnStartScatter();
      SpinResult spinResult = m_spinResult;
      if (!spinResult.randomFreeSpins && spinResult.scatter)
      {
        // Kept so RemovePopupScene can finish this action when the popup closes.
        m_scatter = action;
        if (m_scatter.Line != null)
        {
          // The line shows videos while the mini-game runs; RemovePopupScene sets it back to All.
          m_scatter.Line.SetDrawMode(WinLine.DrawMode.Videos);
        }

        var gm = GameFeatureManager;
        try
        {
          // The bonus call is repeated while it fails, until CancellationToken is cancelled.
          var _response = await _requestFacade.CallAndRepeatWhileFails(() => _gameService.BonusAsync<ScatterMiniGameMessage>(0, m_subGameId,
                                                               Slots.Common.Plugin.Model.BonusAction.StartMiniGame,
                                                               ApiRequest.Cheat.None), CancellationToken);

          OnScatterResult(_response, action);

        }
        catch (OperationCanceledException)
        {

        }
      }
      else if (m_spinResult.randomFreeSpins)
      {
        StartRespins(action);
      }
      else
      {
        base.OnStartScatter(action);
      }
    }

    /// <summary>
    /// With no win lines, the line is restored, the action is finished and the plugin returns to
    /// Idle. Otherwise the result is kept and the slot plays it, raising ScatterFinishedEvent when
    /// done.
    /// </summary>
    private void OnScatterResult(Slots.Common.API.Model.Machine.ScatterMiniGameMessage response, IScattterAction action)
    {
      SpinResult spinResult = m_spinResult;
      ScatterMiniGameMessage scatterResult = response;
      if (spinResult.winLines == null)
      {
        if (action.Line != null)
        {
          action.Line.SetDrawMode(WinLine.DrawMode.All);
        }
        action.Finish();
        SwitchToStatePending(VideoSlotPluginState.Idle);
      }
      else
      {
        m_scatterResult = scatterResult;
        Slot3 slot1 = (Slot3)m_slot;
        slot1.ScatterFinishedEvent += ScatterFinished;
        slot1.ShowScatterResult(scatterResult, spinResult, action);
      }
    }

    /// <summary>
    /// Unsubscribes itself, so it runs once for each subscription made in OnScatterResult. It then
    /// builds, scales and centers the result popup from the scatter scene resource.
    /// </summary>
    private void ScatterFinished()
    {
      // Does nothing once the plugin is disposed.
      if (IsDisposed)
      {
        return;
      }
      Slot3 slot = (Slot3)m_slot;
      slot.ScatterFinishedEvent -= ScatterFinished;
      var sceneInitBuilder = new SceneBuilder();
      m_popupScene = sceneInitBuilder.BuildScene(m_game, m_contentManager, m_contentManager.Load<SceneResource>("slot/scatter/scene.object"));
      Utils.AddIpadScale(m_popupScene.TransformModel);
      Utils.CenterScene(m_popupScene, m_game);
      Utils.FixSlotCoordinateSystemPosition(m_popupScene);

      // Sums every possible win, e.g. 100, 250 and 50 give 350. The sum is reported and printed
      // after a dollar sign.
      long totalWin = 0;
      foreach (long win in m_scatterResult.possibleWins)
      {
        totalWin += win;
      }

      FirePointsChanged(totalWin);

      var winText = m_popupScene.FindById<BitmapTextSceneObject>("won.text");
      winText.TextRenderer.Text = "$" + StringFormater.StringSeparatedByCommaFromNumber(totalWin);
      var openChestBtn = m_popupScene.FindById<Button>("back.button");
      //hide share for video bonus
      var shareCheckbox = m_popupScene.FindById<CheckBox>("share.checkbox");
      shareCheckbox.Hidden = true;


      // The tap is moved to the game thread, where the popup is removed before ScatterPopupClosed
      // reports the total.
      openChestBtn.Up += (b, t1, t2) => _dispatcher.ToGameThreadAsync(() =>
      {
        RemovePopupScene();
        FireScatterPopupClosed(new ScatterEventArgs(SubGameId, totalWin, 1));
      });

      DimScene(m_popupScene, false);

      // The filter is stored so RemovePopupScene can take it off the scene again.
      _eventFilter = new PopupEventFilter(m_popupScene);
      m_scene.EventFilters.Add(_eventFilter);

      // Added last, after its text, button and dim are set up.
      Scene.AddChild(m_popupScene);
    }

    /// <summary>
    /// Finishes the scatter stored by OnStartScatter and tears the popup down. m_popupScene is set
    /// to null so OnNavigateBack and Destroy see no popup.
    /// </summary>
    private void RemovePopupScene()
    {
      if(IsDisposed) return;

      if (_eventFilter != null)
      {
        m_scene.EventFilters.Remove(_eventFilter);
        _eventFilter = null;
      }

      // The line goes back to full drawing only when no free spins remain.
      if (m_scatter.Line != null && m_spinResult.freeSpins <= 0)
      {
        m_scatter.Line.SetDrawMode(WinLine.DrawMode.All);
      }

      m_scatter.Finish();
      RemoveDimSprite();
      Scene.RemoveChild(m_popupScene);
      m_popupScene.Dispose();
      m_popupScene = null;
      SwitchToStatePending(VideoSlotPluginState.Idle);
      var slot3 = (Slot3)m_slot;
      slot3.DisposeScatterSoundManager();
    }

    public override bool OnNavigateBack()
    {
      // Back closes an open popup and counts as handled.
      if (m_popupScene != null)
      {
        RemovePopupScene();
        return true;
      }

      return base.OnNavigateBack();
    }

    /// <summary>
    /// A descriptor is marked as respins when the spin gave random free spins.
    /// </summary>
    protected override FreeSpinsDescr GetFreeSpinsDescr(SpinResult spinResult)
    {
      FreeSpinsDescr3 descr = (FreeSpinsDescr3)base.GetFreeSpinsDescr(spinResult);
      descr.respins = spinResult.randomFreeSpins;
      return descr;
    }

    private class FreeSpinsDescr3 : FreeSpinsDescr
    {
      public bool respins;
    }
    private const int ICON_ID_SCATTER = 1;
    /// <summary>
    /// Mini-game result held from OnScatterResult until ScatterFinished builds the popup.
    /// </summary>
    private ScatterMiniGameMessage m_scatterResult;
    private IScattterAction m_scatter;
    /// <summary>
    /// Null whenever no result popup is shown.
    /// </summary>
    private SceneObject m_popupScene;

    private AbstractEventFilter _eventFilter;
  }
}
