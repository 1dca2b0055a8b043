/*
 * Adds a pick-a-scatter mini-game on top of the video slot plugin. When a spin result carries a
 * scatter that is neither random free spins nor of type "FREE_SPINS", OnStartScatter queues an
 * interval sequence whose start shows the scatter sprite, subscribes to the touchable slot's
 * selection and choose-animation events, and starts the scatter animation; other results go to the
 * base handling. A selection sends a bonus request that is repeated while it fails, and the
 * response leads to ShowScatterResult and then ScatterFinished, which either opens a result popup
 * or starts the bonus game, depending on IsWin. Closing the popup, by its back button or by back
 * navigation, tears down the popup, filter, dim sprite and sound manager and then raises
 * ScatterPopupClosed. If the spin also had free-spin win lines, a one-shot handler on that event
 * restarts the scatter path as free spins.
 */
using ReelsEngine.V2ToV3Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Events.Filters;
using Evtero.Resource.Scene.V1;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.DeviceInfo;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
  public abstract class SelectableVideoSlot : VideoSlotPlugin
  {
    /// <summary>
    /// Action stored when the pick sequence begins; RemoveScatterPopup redraws its whole win line
    /// and finishes it.
    /// </summary>
    private IScattterAction m_scatter;

    protected ISoundManager m_scatterSoundManager;

    /// <summary>
    /// Holds the activator for the sequence built in OnStartScatter; each call replaces it.
    /// </summary>
    private ActionActivator m_scatterActionActivator;

    protected const int DefaultScatterIconId = 1;

    /// <summary>
    /// Compared against view reel cells in OnReelStopped and reported in ScatterEventArgs when the
    /// popup closes.
    /// </summary>
    protected abstract int ScatterIconId { get; }

    protected bool m_isBigBorder;

    protected SceneObject m_popupScene;

    private PopupEventFilter _popupEventFilter;

    /// <summary>
    /// Kept so OnNavigateBack can close the popup the same way its back button does.
    /// </summary>
    private ScatterFinishedEventArgs _scatterPopupArgs;

    protected SceneObject m_scatterObj;

    private SceneObject m_logoObj;

    /// <summary>
    /// Casts m_slot on every access; a null m_slot gives null, which the null check in Destroy
    /// relies on.
    /// </summary>
    protected ITouchableSlot TouchableSlot { get { return ((ITouchableSlot)m_slot); } }

    private bool _isAfterScatterGame = false;

    /// <summary>
    /// Only one of these is set per popup, depending on whether the popup is built from a V1 or a
    /// V2 scene.
    /// </summary>
    private AbstractButton _btnCheck;
    private AbstractButton _btnCheckV2;

    protected SelectableVideoSlot(SlotsGame game, int subGameId, IGameService gameService, UserSettings userSettings, GameSession gameSession,
                                  IDispatcher dispatcher, Slots.Common.Screen.IUiControlFactory uiFactory, bool isLoadingSceneV2 = true)
      : base(game, subGameId, gameService, userSettings, gameSession, dispatcher, uiFactory, isLoadingSceneV2)
    {
    }

    protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
    {
      return new TouchableSlot(game, commonContentManager, _dispatcher);
    }

    protected abstract void OnSelectScatterSlot(int selected);

    /// <summary>
    /// The logo is hidden only when a scatter sprite exists. m_scatterSoundManager is used without
    /// a null check, so it must be assigned before this runs.
    /// </summary>
    protected virtual void OnStartScatterProcessing(IScattterAction action)
    {
      if (m_scatterObj != null)
      {
        m_scatterObj.SetVisibility(true);

        if (m_logoObj != null)
        {
          m_logoObj.SetVisibility(false);
        }
      }

      m_scatterSoundManager.Play("icon_1");
      TouchableSlot.StartScatterAnimation(m_spinResult, action);
    }

    /// <summary>
    /// Releases the sound manager, popup filter and popup, and unhooks the choose handler before
    /// the base teardown.
    /// </summary>
    public override void Destroy()
    {
      if (m_scatterSoundManager != null)
      {
        m_scatterSoundManager.Dispose();
        m_scatterSoundManager = null;
      }

      if (_popupEventFilter != null)
      {
        Scene.GetEventFilters().Remove(_popupEventFilter);
        _popupEventFilter = null;
      }

      if (m_popupScene != null)
      {
        Scene.RemoveChild(m_popupScene, ComponentRemoveMode.Dispose);
        m_popupScene.Dispose();
      }

      if (TouchableSlot != null)
      {
        TouchableSlot.OnChooseAnimationStarted -= ChooseAnimationStarted;
      }

      base.Destroy();
    }

    protected override void OnReelTouched(int index)
    {
      // Touching the fourth reel only arms a cheat for the next spin and skips the base touch
      // handling.
      if (index == 3)
      {
        m_cheatOnNextSpin = ApiRequest.Cheat.BIG_FREE_SPIN;
        return;
      }

      base.OnReelTouched(index);
    }

    protected override void OnReelStopped(int reelIndex)
    {
      base.OnReelStopped(reelIndex);

      // Checks the cell at this reel in every view row; for example, if any row holds
      // ScatterIconId at reel 2, OnScatterAppeared(2) is called.
      if (m_spinResult.viewReels.Any(viewReel => viewReel[reelIndex] == ScatterIconId))
      {
        TouchableSlot.OnScatterAppeared(reelIndex);
      }
    }

    public override void Create(SlotsGame game, IContentManager commonContentManager)
    {
      base.Create(game, commonContentManager);
      // Falls back to the shutter sprite; whichever is found stays hidden until
      // OnStartScatterProcessing shows it.
      m_scatterObj = m_slot.Scene.FindById<SceneObject>("scatter.sprite") ?? m_slot.Scene.FindById<SceneObject>("shutter.sprite");
      m_logoObj = m_slot.Scene.FindById<SceneObject>("logo.sprite");

      if (m_scatterObj != null)
      {
        m_scatterObj.SetVisibility(false);
      }
    }

    protected override void OnStartScatter(IScattterAction action)
    {
      _freeSpinsLoopingSong = null;
      SpinResult spinResult = m_spinResult;
      // Both intervals take zero time and run in sequence, but only one of them gets a Beginning
      // hook: the first for the pick path, the second for the base path.
      AbstractIntervalAction scatter = new EmptyIntervalAction(0);
      AbstractIntervalAction emptyAction = new EmptyIntervalAction(0);

      // For example, scatter set, randomFreeSpins false and type "FREE_SPINS" goes to the base
      // path; any other type starts the pick game.
      if (!spinResult.randomFreeSpins && spinResult.scatter && spinResult.scatterType != "FREE_SPINS")
      {
        m_footer.SetFreeSpinMode(false);
        ShowInfoBorder();
        Action begin = null;
        // The handler detaches itself first so the pick setup runs only once.
        begin = delegate
        {
          scatter.Beginning -= begin;
          TouchableSlot.OnSelectScatterSlot += SelectScatterSlot;
          TouchableSlot.OnChooseAnimationStarted += ChooseAnimationStarted;
          m_scatter = action;
          OnStartScatterProcessing(action);
        };
        scatter.Beginning += begin;

        // The relaunch handler is registered before the pick starts, so it is already in place
        // when the popup closes.
        if (NeedRunFreeSpinsAfterScatter(spinResult))
        {
          RunFreeSpinAfterScatter(spinResult);
        }
      }
      else
      {
        emptyAction.Beginning += () => base.OnStartScatter(action);
      }

      m_scatterActionActivator = new ActionActivator(m_game.FramePulse,
                                                     new SequenceInterval(scatter, emptyAction));
      m_scatterActionActivator.Start();
    }

    void RunFreeSpinAfterScatter(SpinResult spinResult)
    {
      // Stops the plugin from entering the free-spin state until the intro popup closes and
      // OnIntroFreeSpinsPopupClosed sets this back.
      _canChangeStateToFreeSpin = false;

      EventHandler<ScatterEventArgs> scatterPopupClosedHandler = null;
      // One-shot: sets scatterType to "FREE_SPINS" so that the nested OnStartScatter(null) takes
      // the base path with a null action.
      scatterPopupClosedHandler = (s, e) =>
        {
          ScatterPopupClosed -= scatterPopupClosedHandler;
          IntroFreeSpinsPopupClosed += OnIntroFreeSpinsPopupClosed;
          spinResult.scatterType = "FREE_SPINS";
          OnStartScatter(null);
        };

      ScatterPopupClosed += scatterPopupClosedHandler;
    }

    bool NeedRunFreeSpinsAfterScatter(SpinResult spinResult)
    {
      return spinResult.winLines.Any(line => TouchableSlot.IsFreeSpinWinLine(spinResult, line));
    }

    protected virtual bool NeedsScatterInfoBorder()
    {
      return true;
    }

    protected virtual string GetScatterInfoText()
    {
      return "PICK A SCATTER";
    }

    private void ShowInfoBorder()
    {
      m_footer.SlotFooter.InfoText.TextRenderer.Text = GetScatterInfoText();
      m_footer.SetScatterBorderMode(NeedsScatterInfoBorder());
    }

    /// <summary>
    /// Detaches itself so the subclass hook fires once per subscription made in OnStartScatter.
    /// </summary>
    void ChooseAnimationStarted(object sender, EventArgs e)
    {
      if (TouchableSlot != null)
      {
        TouchableSlot.OnChooseAnimationStarted -= ChooseAnimationStarted;
      }

      OnChooseAnimationStarted();
    }

    protected abstract void OnChooseAnimationStarted();

    /// <summary>
    /// The subclass hook runs before the request. The request is repeated until it succeeds or
    /// CancellationToken cancels it; cancellation is swallowed, so OnScatterResult is then never
    /// called.
    /// </summary>
    async void SelectScatterSlot(object sender, SelectedScatterEventArgs e)
    {
      OnSelectScatterSlot(e.Selection);
      var gameFeatureManager = GameFeatureManager;

      try
      {
        OnScatterResult(await _requestFacade.CallAndRepeatWhileFails(() => _gameService.BonusAsync<ScatterMiniGameMessage>(e.Selection, m_subGameId), CancellationToken));
      }
      catch (OperationCanceledException) { /* ignore */ }
    }

    void OnScatterResult(ScatterMiniGameMessage response)
    {
      ScatterMiniGameMessage scatterResult = response;

      // Unsubscribed here so later selections send no further requests.
      TouchableSlot.OnSelectScatterSlot -= SelectScatterSlot;

      // With no win lines the result is not shown and the plugin returns to Idle.
      if (m_spinResult.winLines != null)
      {
        TouchableSlot.OnScatterFinished += ScatterFinished;
        TouchableSlot.ShowScatterResult(scatterResult);
      }
      else
      {
        SwitchToStatePending(VideoSlotPluginState.Idle);
      }
    }

    /// <summary>
    /// Clears the pick border and unhooks itself before choosing between the popup and the bonus
    /// game.
    /// </summary>
    protected virtual void ScatterFinished(object sender, ScatterFinishedEventArgs e)
    {
      m_footer.SetScatterBorderMode(false);
      _isAfterScatterGame = true;
      TouchableSlot.OnScatterFinished -= ScatterFinished;

      if (!e.IsWin)
      {
        _scatterPopupArgs = e;
        m_popupScene = CreateScatterPopup(e);
        // The text id can be overridden by the "totalwin" configuration value; otherwise
        // "totalwin.text" is used.
        BitmapTextSceneObject winText = m_popupScene.FindById<BitmapTextSceneObject>(TouchableSlot.Configuration.GetValue(ConfigurationSectionType.None, "totalwin") ?? "totalwin.text");
        winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(e.WinAmount);
        Utils.FixTextScale(winText);
        FirePointsChanged(e.WinAmount);
        m_footer.SetWin(e.WinAmount);

        // The filter is added before the popup is attached, and RemoveScatterPopup later removes
        // it again.
        _popupEventFilter = new PopupEventFilter(m_popupScene);
        Scene.GetEventFilters().Add(_popupEventFilter);
        Scene.AddChild(m_popupScene);
        DimScene(m_popupScene);
      }
      else
      {
        m_scatterSoundManager.Stop("scatter_finish");
        m_scatterSoundManager.Dispose();
        m_scatterSoundManager = null;
        OnStartBonusGame(null);
        SwitchToStatePending(VideoSlotPluginState.Idle);
      }

      // Refreshes the free-spin counter text from the spin result once the pick game ends.
      if (m_spinResult != null && m_freeSpinsDescrReusable != null)
      {
        m_freeSpinsDescrReusable.count = m_spinResult.freeSpins;
        UpdateFreeSpinText(m_freeSpinsDescrReusable);
      }
    }

    /// <summary>
    /// Returns true while a popup is open, so back navigation only closes the popup.
    /// </summary>
    public override bool OnNavigateBack()
    {
      if (m_popupScene != null)
      {
        if (_scatterPopupArgs != null)
        {
          OnScatterPopupClosePressed(_scatterPopupArgs);
        }
        else
        {
          RemoveScatterPopup();
        }
        return true;
      }

      return base.OnNavigateBack();
    }

    protected virtual void RemoveScatterPopup()
    {
      // Popup closes are dispatched asynchronously and may arrive after disposal; the IsDisposed
      // guard makes them a no-op then.
      if (IsDisposed)
      {
        return;
      }

      if (m_scatter != null)
      {
        if (m_scatter.Line != null)
        {
          m_scatter.Line.SetDrawMode(WinLine.DrawMode.All);
        }

        m_scatter.Finish();
      }

      RemoveDimSprite();
      Scene.GetEventFilters().Remove(_popupEventFilter);
      _popupEventFilter = null;

      if (m_popupScene != null)
      {
        Scene.RemoveChild(m_popupScene, ComponentRemoveMode.Dispose);
        m_popupScene.Dispose();
        m_popupScene = null;
      }

      if (m_scatterSoundManager != null)
      {
        m_scatterSoundManager.Dispose();
        m_scatterSoundManager = null;
      }

      if (m_scatterObj != null)
      {
        m_scatterObj.SetVisibility(false);

        if (m_logoObj != null)
        {
          m_logoObj.SetVisibility(true);
        }
      }

      OnScatterPopupRemoved();
    }

    /// <summary>
    /// By default the plugin returns to Idle; subclasses can override where it goes next.
    /// </summary>
    protected virtual void OnScatterPopupRemoved()
    {
      SwitchToStatePending(VideoSlotPluginState.Idle);
    }

    protected virtual SceneObject CreateScatterPopup(ScatterFinishedEventArgs e)
    {
      Evtero.Scene.V1.Builders.V1.SceneBuilder sceneBuilder = new Evtero.Scene.V1.Builders.V1.SceneBuilder();

      // A missing "scene2.0" value means a V1 scene; any present value must parse as a boolean, or
      // Boolean.Parse throws.
      var local2_0String = m_slot.Configuration.GetValue(ConfigurationSectionType.None, "scene2.0");
      bool local2_0Scene = false;
      if(local2_0String != null)
      {        
        local2_0Scene = Boolean.Parse(local2_0String);
      }  

      SceneObject popup; 
      if(local2_0Scene == false)
      {
          Evtero.Resource.Scene.V1.SceneResource popupRes = m_contentManager.Load<Evtero.Resource.Scene.V1.SceneResource>("slot/scatter/scene.object");
          popup = sceneBuilder.BuildScene(m_game, m_contentManager, popupRes);
          // Ids can come from configuration; the V1 defaults use dots and the V2 defaults use
          // underscores.
          _btnCheck = popup.FindById<AbstractButton>(TouchableSlot.Configuration.GetValue(ConfigurationSectionType.None, "share.checkbox") ?? "share.checkbox");
          SceneObject btnBack = popup.FindById<SceneObject>(TouchableSlot.Configuration.GetValue(ConfigurationSectionType.None, "back.button") ?? "back.button");
          if (_btnCheck != null)
            _btnCheck.Hidden = true;
          // The close is marshalled onto the game thread before the popup is torn down.
          btnBack.TouchEvent += (b, ev) => _dispatcher.ToGameThreadAsync(() => OnScatterPopupClosePressed(e));
          popup.TransformModel.AddIpadScale();
          popup.CenterScene(m_game);
          popup.FixSlotCoordinateSystemPosition();
      }
      else
      {
          Evtero.Scene.V2.Builders.V2.SceneBuilder sceneBuilderV2 = new Evtero.Scene.V2.Builders.V2.SceneBuilder(m_game, m_contentManager);

          Evtero.Resource.Scene.V2.SceneResource popupResV2 = m_contentManager.Load<Evtero.Resource.Scene.V2.SceneResource>("slot/scatter/scene.object");
          popup = sceneBuilderV2.BuildSceneObject<SceneObject>("root", popupResV2); 
          _btnCheckV2 = popup.FindById<Evtero.Scene.V2.Widgets.AbstractButton>(TouchableSlot.Configuration.GetValue(ConfigurationSectionType.None, "share.checkbox")?? "share_checkbox");
          SceneObject btnBack   = popup.FindById<SceneObject>(TouchableSlot.Configuration.GetValue(ConfigurationSectionType.None, "back.button")?? "back_button");
          if(_btnCheckV2 != null)
          _btnCheckV2.Hidden = true;
          btnBack.TouchEvent += (b, ev) => _dispatcher.ToGameThreadAsync(() => OnScatterPopupClosePressed(e));

          popup.TransformModel.Origin = Vector2D.Zero;                
          popup.TransformModel.AddIpadScale();
          
          Vector2D oldOrigin = popup.TransformModel.Position;                     
          var scatterPlane = m_game.RenderContext.DeviceContext.ProjectionState.Description.Planes;
          
          // Centers the popup horizontally on the projection plane: for example, width 1024, popup
          // width 800 and scale 1 give x = (1024 − 800) / 2 = 112.
          popup.TransformModel.Position = new Vector2D((scatterPlane.Width - (popup.Size.Width * popup.TransformModel.ScaleX)) / 2.0F, popup.TransformModel.Position.Y);
          
          // A positive origin X is shifted by the same amount the position moved.
          if(popup.TransformModel.Origin.X > 0)
          {
            popup.TransformModel.Origin = new Vector2D(popup.TransformModel.Origin.X - (oldOrigin.X - popup.TransformModel.Position.X), popup.TransformModel.Origin.Y);
          }
      }
      return popup;
    }

    private void OnScatterPopupClosePressed(ScatterFinishedEventArgs e)
    {
      // The popup is torn down before the event fires, so the free-spin relaunch handler runs on a
      // cleared scene.
      RemoveScatterPopup();
      FireScatterPopupClosed(new ScatterEventArgs(SubGameId, e.WinAmount, ScatterIconId));
    }

    /// <summary>
    /// One-shot: detaches itself, lifts the free-spin block, then enters FreeSpin directly.
    /// </summary>
    protected void OnIntroFreeSpinsPopupClosed(object sender, EventArgs e)
    {
      _canChangeStateToFreeSpin = true;
      IntroFreeSpinsPopupClosed -= OnIntroFreeSpinsPopupClosed;
      SwitchToState(VideoSlotPluginState.FreeSpin);
    }
  }
}
