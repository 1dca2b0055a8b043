/*
 * A multi-round "pick one item" bonus game: the player touches one of ItemsCount items, the
 * round's result animations play, and then the game either moves to the next round scene or shows
 * the finish popup. Create reads the XML config, builds the current round scene and the shared
 * info panel, and may cover them with a start screen until its play button is pressed. A touch
 * then passes through ButtonOnUp and OnItemSelected, where the professor animation plays except in
 * round 5. The chained animation callbacks then run ProcessResponse, ShowResults and finally
 * Finish or GoToRound. _currRound, m_minigameSceneObject and m_items are shared by all these
 * steps, and each round rebuilds them. Each animation callback checks IsDisposed first, so nothing
 * runs after the game is torn down.
 */
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Exceptions;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Tools;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Helpers;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;
using Evtero.Resource.Scene.V2;
using Evtero.Ext.Scene;
using static ZALVETIA.Machines.Shared.Utils;

namespace ZALVETIA.Machines.Minigame.MiniGame
{
  public class MiniGame17: SmartMiniGamePluginV2
  {
    #region Variables

    /// <summary>
    /// Professor state machine of the current round scene. BuildMainSceneObject does not reassign
    /// it in round 5, so it keeps the previous round's value there, and every use is guarded by a
    /// round-5 check.
    /// </summary>
    private BaseState m_buttonsStMachine;
    /// <summary>
    /// Per-item button state machines, indexed 0..ItemsCount-1 from the ids btn0, btn1 and so on;
    /// they are rebuilt with each round scene and receive "dim" for the items that were not picked.
    /// </summary>
    private BaseState[] m_buttonsStMachines;

    /// <summary>
    /// Info panel state machine; it receives "level{_currRound - 1}", so round 1 sends "level0".
    /// </summary>
    private BaseState m_roundStMachine;

    /// <summary>
    /// Win and lose result animations from the info panel; ShowResults picks one of them by whether
    /// the level amount is above zero.
    /// </summary>
    private SceneObject m_winObj;
    private SceneObject m_loseObj;
    private BitmapTextSceneObject m_winAmountText;

    /// <summary>
    /// Panel and per-item texts that reveal what the unpicked items held; both arrays are indexed
    /// like m_items.
    /// </summary>
    private BaseState m_dimmedStMachine;
    private BitmapTextSceneObject[] m_dimmedAmountTexts;
    private BaseState[] m_dimmedTextsStMachines;

    /// <summary>
    /// Last finish popup built by BuildFinishScene; ShowFinishScreen drives its "page" state
    /// machine.
    /// </summary>
    private SceneObject m_finishScene;
    /// <summary>
    /// Scene of the round being played; GoToRound replaces it with the next round's scene.
    /// </summary>
    private SceneObject m_minigameSceneObject;


    /// <summary>
    /// Format string filled with the item's location index to build a prize text id for RoundItem.
    /// </summary>
    protected string PrizeTextPattern{ get; set; }

    /// <summary>
    /// Format string filled with the item's location index to find each item's scene object.
    /// </summary>
    protected string ItemPattern{ get; set; }

    /// <summary>
    /// Number of selectable items per round, read in ProcessConfig; it stays 0 when the config
    /// omits it, and then no items, buttons or dimmed texts are created.
    /// </summary>
    protected int ItemsCount{ get; set; }

    private readonly List<RoundItem> m_items = new List<RoundItem>();

    /// <summary>
    /// Name of the looping background track now playing, so the next music change can stop it; it
    /// is empty until the first track starts.
    /// </summary>
    private string m_currBgMusic = "";
    #endregion

    /// <summary>
    /// Passes fixed ids to the base and sets the element ids that ShowFinishScreen looks up in the
    /// finish popup.
    /// </summary>
    public MiniGame17(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager contentManager) : base(1, 17, gameService, startParams, dispatcher, game, contentManager)
    {
        ResConfig.finalPopupBackButton = "backBtn";
        ResConfig.finalPopupShareCheckbox = "shareCheckbox";
        ResConfig.finalPopupTotalwin="win_text";
        ResConfig.finalPopupFormula="win_formula_text";
        ResConfig.finalPopupTotalwinLoseCase="lose_text";
        ResConfig.finalPopupFormulaLoseCase="lose_formula_text";
    }

    public override void Create()
    {
      // Cleared before base.Create so the horizontal re-centering below runs only if it is true
      // again by the time the scene is built.
      m_needsSceneReposition = false;
      base.Create();
      // Must run before BuildMainSceneObject and the loops below, because ItemsCount sizes every
      // per-item array.
      ProcessConfig();

      var minigameScene = BuildMainSceneObject();
      m_minigameSceneObject = minigameScene;
      if (minigameScene != null)
      {

        // Centers the scene horizontally: with a width of 1024 and a scene width of 854, X becomes
        // 85. The origin is then moved by the same X shift, so the transform pivot stays over the
        // same part of the scene.
        if (m_needsSceneReposition)
        {
          Vector2D oldMiniGameSceneObjectPosition = m_minigameSceneObject.TransformModel.Position;
          m_minigameSceneObject.TransformModel.Position = new Vector2D(
            (CoordinateSystem.Width - m_minigameSceneObject.Size.Width) * 0.5f,
            m_minigameSceneObject.TransformModel.Position.Y);
          if (m_minigameSceneObject.TransformModel.Origin.X > 0)
          { 
            m_minigameSceneObject.TransformModel.Origin = new Vector2D(m_minigameSceneObject.TransformModel.Origin.X + m_minigameSceneObject.TransformModel.Position.X - oldMiniGameSceneObjectPosition.X, m_minigameSceneObject.TransformModel.Origin.Y);
          }
        }

        _rootScene.AddChild(minigameScene);

        var originalSystemScreen = CoordinateSystem;
        // Shifts X by (854 - width) / 2; with a width of 1136 this subtracts -141, which moves the
        // scene 141 to the right.
        minigameScene.TransformModel.Position = new Vector2D(minigameScene.TransformModel.Position.X -
                                                                   (854 - originalSystemScreen.Width) / 2f,
          minigameScene.TransformModel.Position.Y);
      }

      // The info panel, dimmed texts and start screen are built only when a bonus start message
      // exists.
      if (_bonusStartGameMessage != null)
      {
        SceneBuilder builder = new SceneBuilder(_game, _roundContentManager);

        SceneResource infoPanelRes =
          _roundContentManager.Load<SceneResource>("bonus/round/scenInfo.object");
        var roundScene = builder.BuildSceneObject<SceneObject>("root", infoPanelRes);
        _rootScene.AddChild(roundScene);

        CentringForIpad(roundScene);

        var originalSystemScreen = CoordinateSystem;
        if (IsIPad)
        {
          // On iPad the shift is applied only when the panel reports a zero size; otherwise the
          // slot coordinate fix is used.
          if (Size.IsValueZero(roundScene.Size))
          {
            roundScene.TransformModel.Position = new Vector2D(roundScene.TransformModel.Position.X -
                                                              (854 - originalSystemScreen.Width) / 2f,
              roundScene.TransformModel.Position.Y);
          }
        }
        else
        {
          roundScene.FixSlotCoordinateSystemPosition();
        }

        _textTotalWin = roundScene.FindById<BitmapTextSceneObject>("total_win");
        UpdateTotalWinText();

        m_roundStMachine = roundScene.FindById<SceneObject>("InfoPanel").StateMachine;

        m_winObj = roundScene.FindById<SceneObject>("WinLevelAnim");
        m_winAmountText = m_winObj.FindById<BitmapTextSceneObject>("winText");

        m_loseObj = roundScene.FindById<SceneObject>("loose_anim");

        m_dimmedStMachine = roundScene.FindById<SceneObject>("DimmedText").StateMachine;

        // Dimmed result objects are found by the ids dimmedResult0..ItemsCount-1, so their indices
        // match the item selection index used in ShowResults.
        m_dimmedTextsStMachines = new BaseState[ItemsCount];
        m_dimmedAmountTexts = new BitmapTextSceneObject[ItemsCount];
        for (int i = 0; i < ItemsCount; i++)
        {
          SceneObject dimmedTextObj = roundScene.FindById<SceneObject>($"dimmedResult{i}");
          m_dimmedTextsStMachines[i] = dimmedTextObj.StateMachine;
          m_dimmedAmountTexts[i] = dimmedTextObj.FindById<BitmapTextSceneObject>("dimmedWinText");
        }

        // Items are looked up from the root, so they are found in the round scene and in the info
        // panel alike.
        _mainScene = _rootScene;
        UpdateItems(_rootScene);

        // Controls stay disabled while the start screen is up; its play button removes the cover
        // and the start screen, frees the start content manager, enables controls and switches to
        // round music.
        if (ShowStartUpScreen())
        {
          SceneObject startScContainer = new SceneObject(_game);
          IContentManager startContentManager = CreateManagedContentManager(_game.Platform, _globalContentManager, this.GetPackageName());
          infoPanelRes = startContentManager.Load<SceneResource>(GetStartPath() + "scene.object");
          SceneObject startScene = builder.BuildSceneObject<SceneObject>("root", infoPanelRes);
          startScene.FindById<SceneObject>("playBtn").TouchEvent += delegate(SceneObject sceneObject, AbstractTouchEvent ev) 
          {
            _soundManager.Play("button_click", false, false);
            SceneObject coverScene = _rootScene.FindById<SceneObject>(ResConfig.backgroundLoadingSprite);
            if(coverScene != null)
            {
              _rootScene.RemoveChild(coverScene, ComponentRemoveMode.FROM_PARENT_AND_DISPOSE);
            }
            _rootScene.RemoveChild(startScContainer, ComponentRemoveMode.FROM_PARENT_AND_DISPOSE); 
            DestroyManagedContentManager(startContentManager);
            EnableControls(true);
            PlayRoundBackgroundMusic();

          };
          FadeSceneObject dimSprite = CreateDimSprite();
          startScContainer.AddChild(dimSprite);
          startScContainer.AddChild(startScene);

          EnableControls(false);
          _rootScene.AddChild(startScContainer);

          // The same (854 - width) / 2 shift as the main scene, plus the coordinate-system left
          // edge when not on iPad.
          if (Size.IsValueZero(startScContainer.Size))
          {
            float xpos = startScContainer.TransformModel.Position.X -
                         (854 - originalSystemScreen.Width) / 2f +
                         (IsIPad ? 0 : CoordinateSystem.Left);
            startScContainer.TransformModel.Position = new Vector2D(xpos, startScContainer.TransformModel.Position.Y);
          }

          CentringPopupForIPad(startScene, minigameScene);
         if (!IsIPad)
          {
            startScene.FixSlotCoordinateSystemPosition();
          }
        }
      }
    }

    /// <summary>
    /// On iPad only, puts the popup at the projection's left edge plus half of the space the main
    /// scene leaves free: Left 0, width 1024 and a main width of 854 give X = 85.
    /// </summary>
    private void CentringPopupForIPad(SceneObject startScene, SceneObject mainScene)
    {
      if (IsIPad)
      {
        var originalSystemScreen = RectangleF.ToRectangle(_game.RenderContext.DeviceContext.ProjectionState.Description.Planes);
        startScene.TransformModel.Position = new Vector2D(originalSystemScreen.Left + (originalSystemScreen.Width - mainScene.Size.Width) * 0.5f, startScene.TransformModel.Position.Y);
      }
    }

    /// <summary>
    /// On iPad only: centers the scene, moves its origin by half of the centering delta, then
    /// shifts it left by the screen width minus the scene width.
    /// </summary>
    private void CentringForIpad(SceneObject mainScene)
    {
      if (IsIPad)
      {
        var oldPosition = new Vector2D(mainScene.TransformModel.Position);
        mainScene.CenterScene(_game);
        mainScene.FixSlotCoordinateSystemPosition();
        var delta = (mainScene.TransformModel.Position - oldPosition) * 0.5f;
        mainScene.TransformModel.Origin = new Vector2D(mainScene.TransformModel.Origin.X + delta.X, mainScene.TransformModel.Origin.Y);


        mainScene.TransformModel.Position -= new Vector2D(CoordinateSystem.Width - mainScene.Size.Width, 0);
      }
    }

    /// <summary>
    /// Creates a FadeSceneObject with 0.5f, used behind the start screen and the finish popup.
    /// </summary>
    private FadeSceneObject CreateDimSprite()
    {
      FadeSceneObject dimSprite = new FadeSceneObject(_game, 0.5f);

      return dimSprite;
    }


    private SceneObject BuildMainSceneObject()
    {
      //using separate content manager, because different background pictures may be needed for different rounds 
      if (_roundContentManager == null)
      { 
        // The round content manager is created only once and reused by later rounds and the finish
        // scene.
        _roundContentManager = CreateManagedContentManager(_game.Platform, _roundContentManager, this.GetPackageName());
      }
      SceneBuilder builder = new SceneBuilder(_game, _roundContentManager);

      // Round scenes are zero-based on disk, so round 3 loads "bonus/round/scenLevel2.object".
      SceneResource sceneRes = _roundContentManager.Load<SceneResource>(GetScenePath(_currRound));
      SceneObject minigameScene = builder.BuildSceneObject<SceneObject>("root", sceneRes);

      
      // Expects objects btn0..btn{ItemsCount-1} in every round scene.
      m_buttonsStMachines = new BaseState[ItemsCount];
      for (int i = 0; i < ItemsCount; i++)
      {
        SceneObject itemBtn = minigameScene.FindById<SceneObject>("btn" + i);
        m_buttonsStMachines[i] = itemBtn.StateMachine;
      }
      if (_currRound != 5)
      {
        //round5 has no professor background
        m_buttonsStMachine = minigameScene.FindById<SceneObject>("Professor").StateMachine;
      }
      CentringForIpad(minigameScene);
      return minigameScene;
    }



    /// <summary>
    /// Rebuilds m_items for the given scene, so a list index equals the selection index that is
    /// sent to the server and to the animations. Item ids use FirstItemIndex + i: with an offset of
    /// 0 and ItemsCount 3 they are formatted with 0, 1 and 2.
    /// </summary>
    private void UpdateItems(SceneObject scene)
    {
      m_items.Clear();
      for (int i = 0; i < ItemsCount; i++)
      {
        int locationItemIndex = FirstItemIndex + i;
        RoundItem roundItem = new RoundItem(scene.FindById<SceneObject>(string.Format(ItemPattern, locationItemIndex)), string.Format(PrizeTextPattern, locationItemIndex));
        roundItem.ItemSelected += ButtonOnUp;
        m_items.Add(roundItem);
      }
    }

    #region Flow

    /// <summary>
    /// Shows the current round in the info panel, then starts the intro or round music.
    /// </summary>
    public override void Start()
    {
      base.Start();

      UpdateRoundInfo();
      PlayIntroBackgroundMusic();
    }

    /// <summary>
    /// Round numbers start at 1 while scene files start at 0.
    /// </summary>
    private string GetScenePath(int round)
    {
      return GetRoundPath() + string.Format("scenLevel{0}.object", round - 1);
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Accepts one pick per round: every item is unsubscribed and made untouchable after the first
    /// touch, and GoToRound re-subscribes them through UpdateItems.
    /// </summary>
    protected void ButtonOnUp(object sender, TouchEventArgs e)
    {
      // Touches are ignored while the start screen or the finish flow has controls disabled.
      if (!_sceneControlsEnabled)
      {
        return;
      }
      RoundItem item = sender as RoundItem;

      // The sender is looked up by identity in m_items to get the selection index.
      OnItemSelected(m_items.IndexOf(item));

      _soundManager.Play("item_click", false, false);
      foreach (RoundItem roundItem in m_items)
      {
        roundItem.ItemSelected -= ButtonOnUp;
        roundItem.IsTouchable = false;
      }
      UpdateRoundItemTouchable(false);
    }

    /// <summary>
    /// Outside round 5, plays the professor's "goItem{selection}" animation and adds a sound when
    /// it ends, then hands the selection to the base.
    /// </summary>
    protected override void OnItemSelected(int selection)
    {
      if (_currRound != 5) //round5 has no professor animation
      {
        ((AbstractState) m_buttonsStMachine).FindStateById<AbstractState>("goItem" + selection).EnterAction.Done +=
            delegate
            {
              if (!IsDisposed)
                _soundManager.Play("item_animation_done", false, false);
            };
        m_buttonsStMachine.SendEvent(new ParamEvent<string>("goItem" + selection));
      }
      base.OnItemSelected(selection);
    }

    /// <summary>
    /// Shows the results only after the professor's animation for this pick finishes: at once if it
    /// has already ended, otherwise from its Done event. Round 5 has no such animation and shows
    /// them directly.
    /// </summary>
    protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
    {
      if (_currRound == 5) //round5 will not play any elemental (professor's) animation
      {
        ShowResults(response, localSelection);
        return;
      }

      AbstractState state =
          ((AbstractState)m_buttonsStMachine).FindStateById<AbstractState>("goItem" + localSelection);

      var enterAction = state.EnterAction;
      if (enterAction.IsDone)
      {
        ShowResults(response, localSelection);
      }
      else
      {
        enterAction.Done += delegate
        {
          if (!IsDisposed)
            ShowResults(response, localSelection);
        };
      }
    }

    /// <summary>
    /// Plays the result for the picked item, then reveals the others. The win or lose object is
    /// reset with "clean" and its start state is awaited, and only after that do the other items'
    /// amounts appear. The first unpicked item's reveal animation decides whether the game finishes
    /// or moves to the next round. In round 5 a "finale" action must end before the result
    /// animation starts.
    /// </summary>
    private void ShowResults(BonusLevelResponse response, int localSelection)
    {
      // A level amount of 0 or below counts as a loss and selects the lose animation, sounds and
      // finish texts.
      bool isWinning = response.levelAmount > 0;
      m_winAmountText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.levelAmount);
      string userResult = _currRound == 5 ? "start_level5" : "start";
      var userResultStMachine = isWinning ? m_winObj.StateMachine : m_loseObj.StateMachine;
      AbstractState userResultState = ((AbstractState) userResultStMachine).FindStateById<AbstractState>(userResult);
      userResultStMachine.SendEvent(new ParamEvent<string>("clean"));

      // The dimmed panel state is named "level4" in round 5 and "level0" in the other rounds; it
      // is hidden now and shown when the reveal starts.
      string dimmedResults = _currRound == 5 ? "level4" : "level0";
      m_dimmedStMachine.SendEvent(new ParamEvent<string>("hide"));

      //final result will be showed after user result
      EventUtils.SubscribeFireOnceEvent(
        a => userResultState.EnterAction.Done += a,
        a => userResultState.EnterAction.Done -= a,
          delegate
          {
            if(IsDisposed)
            {
              return;
            }
        // Runs once, when the player's result animation has finished entering.
        UpdateTotalWinText();

        m_dimmedStMachine.SendEvent(new ParamEvent<string>(dimmedResults));

        // Only the first item that was not picked gets the completion handler, so Finish or
        // GoToRound is called once. If every index equals localSelection, no handler is attached
        // here.
        bool firstUnvisible = true;
            for (int i = 0; i < ItemsCount; i++)
            {
              BaseState dimmedStMachine = m_dimmedTextsStMachines[i];
              dimmedStMachine.SendEvent(new ParamEvent<string>("hide"));
              if (i != localSelection)
              {
                // Example: with ItemsCount 3, localSelection 1 and icons [500, _, 0], item 0 shows
                // "500" as a win and drives the next step, while item 2 shows "0" as a lose.
                int amount = (int) response.icons[i];
                string winOrLose = amount > 0 ? "win" : "lose";

                if (firstUnvisible)
                {
                  firstUnvisible = false;

                  AbstractState dimtxtState = ((AbstractState) dimmedStMachine).FindStateById<AbstractState>(winOrLose);
                  // The handler is attached before the "win" or "lose" event below starts that
                  // state.
                  EventUtils.SubscribeFireOnceEvent(
                      a => dimtxtState.EnterAction.Done += a,
                      a => dimtxtState.EnterAction.Done -= a,
                      delegate
                      {
                      if (IsDisposed)
                      {
                        return;
                      }
                      // Finishes with the server's total win and bet when the game has ended,
                      // otherwise builds and moves to the next round.
                      if (m_isMinigameFinished)
                        Finish(new FinishResult(response.totalWin, response.totalbet, isWinning, true));
                      else
                        GoToRound(response, localSelection);
                      }
                      );
                }

                m_dimmedAmountTexts[i].TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(amount);
                dimmedStMachine.SendEvent(new ParamEvent<string>(winOrLose));

                m_buttonsStMachines[i].SendEvent(new ParamEvent<string>("dim"));
              }
            }
          }
      );

      //extra animations
      if (_currRound == 5)
      {
        // The round-5 action name joins the outcome and the index, for example "win2" or "lose0".
        string extraEvent = $"{(isWinning ? "win" : "lose")}{localSelection}";

        AbstractIntervalAction extraAction = (AbstractIntervalAction) m_minigameSceneObject.FindById<SceneObject>("finale").Actions[extraEvent];

        // The result animation and sound wait until this finale action ends; the handler is
        // attached before the event that starts it.
        EventUtils.SubscribeFireOnceEvent(
          a => extraAction.Done += a,
          a => extraAction.Done -= a,
          delegate
          {
          if (IsDisposed)
          {
            return;
          }
          userResultStMachine.SendEvent(new ParamEvent<string>(userResult));
          _soundManager.Play(isWinning ? "round_item_win" : "round_item_lose", false, false);
        }
        );

       m_minigameSceneObject.StateMachine.SendEvent(new ParamEvent<string>(extraEvent));
       _soundManager.Play("round5_item_choose", false, false);
      }
      else
      {
        userResultStMachine.SendEvent(new ParamEvent<string>(userResult));
        _soundManager.Play(isWinning ? "round_item_win" : "round_item_lose", false, false);
      }
    }

    /// <summary>
    /// Disables controls and reports the total win right away, then shows the finish popup after
    /// delay (2000 unless given). A null result skips the popup and asks to close at once.
    /// </summary>
    protected override void Finish(FinishResult result, double delay = 2000)
    {
      EnableControls(false);
      if (result != null)
      {
        OnGameFinished( result.totalWin);
        
        BuildDelayedAction(new DelayedAction(() =>ShowFinishScreen(result)), delay);
      }
      else
      {
        FireCloseRequest(new CloseRequestEventArgs(null));
      }
    }

    /// <summary>
    /// Advances to the next round. The new scene is built and added behind the current one
    /// (DrawOrder minus one), and the old scene's "transition{localSelection}" and the new scene's
    /// "appearance{localSelection}" are played. When the transition ends, the new items, info
    /// panel, touchability and music take over and the old scene is removed.
    /// </summary>
    protected override void GoToRound(BonusLevelResponse response, int localSelection)
    {
      if (IsDisposed)
      {
        return;
      }
      long startTime = Environment.TickCount;
         var prevScene = m_minigameSceneObject;
        // The round must be incremented before BuildMainSceneObject, which loads the scene for
        // _currRound.
        _currRound++;
        
        var newScene = BuildMainSceneObject();
        newScene.DrawOrder = prevScene.DrawOrder - 1;

        m_minigameSceneObject = newScene;
        _rootScene.AddChild(newScene);
        Rectangle originalSystemScreen = CoordinateSystem;
        
          // Off iPad the new scene is always shifted; on iPad only when it reports a zero size.
          if (!IsIPad)
          {
            centrRound(newScene, originalSystemScreen);
          }
          else
          {
            if (Size.IsValueZero(newScene.Size))
            {
              centrRound(newScene, originalSystemScreen);
            }
          }

      ((AbstractState) prevScene.StateMachine).FindStateById<AbstractState>("transition" + localSelection).EnterAction.Done +=
            delegate
            {
            if (IsDisposed)
            {
              return;
            }
            // Runs when the old scene's transition animation ends: the items are rebound to the
            // new scene before the old one is removed.
            UpdateItems(newScene);
            RemoveFromMainScene(prevScene, true);
            UpdateRoundInfo();
            UpdateRoundItemTouchable(true);
            PlayRoundBackgroundMusic();
          };
      // Keeps at least 1000 between the start of GoToRound and the transition: if the build took
      // 300, the transition waits 700; past 1000 it starts at once.
      long elapsed = Math.Abs (Environment.TickCount - startTime);
      if (elapsed > 1000)
      {
        PerformRoundTransition (localSelection, prevScene, newScene);
      }
      else {
        ZALVETIA.Machines.Shared.Utils.BuildDelayedAction (delegate {
          if (IsDisposed)
            return;
          PerformRoundTransition (localSelection, prevScene, newScene);
        }, (int)(1000-elapsed), _game.Platform.GameThreadEnvironment.SynchronizationContext, null);
      }
    }

    /// <summary>
    /// Applies the same (854 - width) / 2 shift to a new round scene.
    /// </summary>
    private static void centrRound(SceneObject newScene, Rectangle coordinateSystem) {
      newScene.TransformModel.Position = new Vector2D(newScene.TransformModel.Position.X - (854 - coordinateSystem.Width) / 2f,
        newScene.TransformModel.Position.Y);
    }

    /// <summary>
    /// The outgoing and incoming animations share the picked index as their suffix, so each pick
    /// can have its own transition.
    /// </summary>
    private void PerformRoundTransition(int localSelection, SceneObject prevScene, SceneObject newScene)
    {
      prevScene.StateMachine.SendEvent(new ParamEvent<string>("transition" + localSelection));
      newScene.StateMachine.SendEvent(new ParamEvent<string>("appearance" + localSelection));
      _soundManager.Play("round_transition", false, false);
    }

    private void UpdateRoundInfo()
    {
      m_roundStMachine.SendEvent(new ParamEvent<string>("level" + (_currRound - 1)));
    }
    #endregion

    #region Background Music

    /// <summary>
    /// Plays the intro loop only in round 1; a game that starts in a later round goes straight to
    /// that round's track.
    /// </summary>
    private void PlayIntroBackgroundMusic()
    {
      if (_currRound > 1)
      {
        PlayRoundBackgroundMusic();
        return;
      }
      m_currBgMusic = "intro_bg_music";
      _soundManager.Play(m_currBgMusic, true, false);
    }

    /// <param name="isWinning"></param>
    private void PlayOutroBackgroundMusic(bool isWinning)
    {
      // Stops the current loop, then loops the win or lose outro track.
      _soundManager.Stop(m_currBgMusic);
      m_currBgMusic = isWinning ? "outro_bg_music_win" : "outro_bg_music_lose";
      _soundManager.Play(m_currBgMusic, true, false);
    }

    private void PlayRoundBackgroundMusic()
    {
      _soundManager.Stop(m_currBgMusic);
      // Round 2 plays "round2_bg_music".
      m_currBgMusic = string.Format("round{0}_bg_music", _currRound);
      _soundManager.Play(m_currBgMusic, true, false);
    }
    #endregion

    #region Overriden methods `FinishScreen` That Use Main Scene

    /// <summary>
    /// Loads the same popup for wins and losses; the outcome is applied in ShowFinishScreen through
    /// the text ids and the "page" state.
    /// </summary>
    protected override SceneObject BuildFinishScene(bool isWinning)
    {
      SceneBuilder builder = new SceneBuilder(_game, _roundContentManager);
      SceneResource scenePath = _roundContentManager.Load<SceneResource>("bonus/win/scene.object");
      SceneObject minigamePanel = builder.BuildSceneObject<SceneObject>("root", scenePath);
      minigamePanel.Initialize();
      m_finishScene = minigamePanel;
      return minigamePanel;
    }

    protected override void ShowFinishScreen(FinishResult result)
    {
      MiniGamePlugin.Log.Debug("ShowFinishScreen: " + result, null);
      // ResultingWin is set before the disposed check, so it holds the total even if no popup is
      // shown.
      ResultingWin = result.totalWin;
      if(IsDisposed)
      {
        return;
      }
      _popupOpened = PopupOpened.Finish;
      SceneObject finishScene = BuildFinishScene(result.isWinning);
      // The text ids set in the constructor choose the win or the lose variant of the total and
      // formula texts.
      BitmapTextSceneObject totalWin = finishScene.FindById<BitmapTextSceneObject>(result.isWinning ? ResConfig.finalPopupTotalwin : ResConfig.finalPopupTotalwinLoseCase);
      BitmapTextSceneObject formula = finishScene.FindById<BitmapTextSceneObject>(result.isWinning ? ResConfig.finalPopupFormula : ResConfig.finalPopupFormulaLoseCase);


      FillFinishScreenTotalWin(result, totalWin);
      FillFininshScreenFormula(result, formula);

      // The share checkbox is optional in the popup and is hidden when present.
      var checkbox = finishScene.FindById<AbstractButton>(ResConfig.finalPopupShareCheckbox);
      if(checkbox != null)
      {
        checkbox.Hidden = true;
      }

      // The back button only requests closing; no other cleanup is done here.
      finishScene.FindById<SceneObject>(ResConfig.finalPopupBackButton).TouchEvent += 
        delegate(SceneObject o, AbstractTouchEvent e)
        {
          _soundManager.Play("button_click", false, false);
          CloseRequestEventArgs arg = new CloseRequestEventArgs(null);
          FireCloseRequest(arg);
        };

      // The dim layer is added before the popup, so it sits between the game and the popup.
      DimScene();

      _rootScene.AddChild(finishScene);
      var originalSystemScreen = CoordinateSystem;
      // When the root reports a zero size, it is shifted like the other scenes so the popup lines
      // up.
      if (Size.IsValueZero(_rootScene.Size))
      {
        float xpos = _rootScene.TransformModel.Position.X -
                     (854 - originalSystemScreen.Width) / 2f +
                     (IsIPad ? 0 : CoordinateSystem.Left);
        _rootScene.TransformModel.Position = new Vector2D(xpos, _rootScene.TransformModel.Position.Y);
      }

      CentringPopupForIPad(finishScene, m_minigameSceneObject);
      if (!IsIPad)
      {
        finishScene.FixSlotCoordinateSystemPosition();
      }

      // PlayFinishSound is empty in this class; the finish audio comes from the outro music below.
      PlayFinishSound(result);
      m_finishScene.FindById<SceneObject>("page").StateMachine.SendEvent(new ParamEvent<string>(result.isWinning ? "win" : "lose"));

      PlayOutroBackgroundMusic(result.isWinning);
    }

    /// <param name="isToucheble"></param>
    protected void UpdateRoundItemTouchable(bool isToucheble)
    {
      // Null items are skipped; items are made touchable again only for the current m_items list.
      if (m_items != null)
        foreach (RoundItem roundItem in m_items)
        {
          if(roundItem != null)
            roundItem.IsTouchable = isToucheble;
        }
    }

    protected override bool ShowStartUpScreen()
    {
      // The start screen appears for any new game, or for a restored one whose bonus level is 0.
      return !_startParams.IsRestored ||
             (_startParams.IsRestored && _bonusStartGameMessage.bonusLevel == 0);
    }

    protected override void DimScene()
    {
      FadeSceneObject dimSprite = CreateDimSprite();
      _rootScene.AddChild(dimSprite);
    }

    #endregion

    #region Overriden Puth

    protected override bool NeedCenterStartScreen
    {
      get { return false; }
    }

    protected override string GetRoundPath()
    {
      return "bonus/round/";
    }

    protected override string PathForSoundManager()
    {
      return "bonus/common"; 
    }

    /// <summary>
    /// Offset added to the item index when formatting ItemPattern and PrizeTextPattern; subclasses
    /// can override it.
    /// </summary>
    protected virtual int FirstItemIndex
    {
      get { return 0; }
    }
    #endregion

    protected override void PlayFinishSound(FinishResult result)
    {
    }

    #region Configuration

    /// <summary>
    /// Reads "item" children of the config's "intro" element by their name attribute. Unknown names
    /// are ignored, a later duplicate overrides an earlier one, and a non-numeric ItemsCount makes
    /// int.Parse throw.
    /// </summary>
    private void ProcessConfig()
    {
      XmlNode intro = m_configFile.Root.Element("intro");
      if (intro != null)
      {
        foreach (XmlNode item in intro.Elements())
        {
          if (item.Name == "item")
          {
            string itemValue = item.Attribute("value");
            switch (item.Attribute("name"))
            {
              case "ItemsCount":
                ItemsCount = int.Parse(itemValue);
                break;
              case "ItemPattern":
                ItemPattern = itemValue;
                break;
              case "PrizeTextPattern":
                PrizeTextPattern = itemValue;
                break;
              default:

                break;
            }
          }
        }
      }

    }
    #endregion

    /// <summary>
    /// Disposes the items of the last round built after the base teardown, then empties the list.
    /// </summary>
    public override void Destroy()
    {
      base.Destroy();

      foreach (RoundItem item in m_items)
      {
        item.Dispose();
      }

      m_items.Clear();
    }
  }
}
