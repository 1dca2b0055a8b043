/*
 * Runs a multi-round bonus minigame. In the lobby the player picks one of several configured
 * items, and that item becomes the horse that travels through the rounds. Odd rounds (1 and 3) are
 * dynamic star rounds: each tap spends one remaining pick, queues a bubble position and reports a
 * selection. Even rounds (2 and 4) are single-choice rounds whose finish animation sets the next
 * pick count. Server responses arrive through ProcessResponse, which dispatches on m_isInLobby and
 * _currRound, and GoToRound moves between rounds, often only after a state machine's enter action
 * completes. After round 4 play returns to round 1 until the response reports the bonus CLOSED,
 * and Start can rebuild all of this from a restore message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using ZALVETIA.Machines.Minigame;
using Evtero;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.MiniGame
{
  /// <summary>
  /// The item picked in the lobby is tracked as m_horseItem and is the only lobby item kept after
  /// selection. Round animations run through its state machine and those of the table and two
  /// background objects.
  /// </summary>
  public class MiniGame15 : SmartMiniGameV2.SmartMiniGamePluginV2
  {
    /// <summary>
    /// Id of the table scene object that receives round state events and hosts the spawned stars.
    /// </summary>
    private const string TABLE_ITEM_PATTERN = "bgStates";
    /// <summary>
    /// Event sent to the table when the lobby response arrives.
    /// </summary>
    private const string TABLE_INTRO_HIDE_PATTERN = "arena_table_hide";

    /// <summary>
    /// ProcessConfig sets these three from the intro config, and they must be set before
    /// BuildMainSceneObject formats them with each item index.
    /// </summary>
    protected string PrizeTextPattern { get; set; }
    protected string ItemPattern { get; set; }
    protected int ItemsCount { get; set; }

    /// <summary>
    /// Holds the lobby items first, and rounds 1 and 3 append their spawned stars.
    /// GoToItemWithOneChoiseRound clears it. Its Count, including hidden tapped stars, is what the
    /// star spawn cap is checked against.
    /// </summary>
    private readonly List<SmartMiniGameV2.RoundItem> m_items = new List<SmartMiniGameV2.RoundItem>();
    private SceneObject m_table_item;
    private SceneObject m_bg1;
    private SceneObject m_bg2;
    private IEnumerable<BitmapTextSceneObject> m_totalWinObjects;
    private IEnumerable<BitmapTextSceneObject> m_selectLeftObjects;
    /// <summary>
    /// World positions of tapped stars, in tap order. Each response in rounds 1 and 3 dequeues one
    /// to place its result bubble, and an empty queue with no picks left ends the star round.
    /// </summary>
    private readonly Queue<Vector2D> bubbles_positions = new Queue<Vector2D>();
    /// <summary>
    /// True until a lobby item is chosen; ProcessResponse, RollbackSelectionChanges and star
    /// spawning branch on it.
    /// </summary>
    private bool m_isInLobby = true;
    /// <summary>
    /// Game time in seconds at the last star spawn.
    /// </summary>
    private double m_currentTime;
    /// <summary>
    /// Spawn cap compared with m_items.Count. It resets to 10 on entering round 1 or 3 and rises by
    /// one on every star tap, so a tapped star leaves room for another.
    /// </summary>
    private int maxCountDisplayedStar = 10;
    private string m_horseId;
    /// <summary>
    /// Stars spawn within m_centerScreen plus or minus m_epsilon; with a coordinate height of 768,
    /// center is 384 and epsilon 192.
    /// </summary>
    private int m_centerScreen;
    private int m_epsilon;
    /// <summary>
    /// Picks remaining in the current star round, shown through SetLeftObjectCount.
    /// </summary>
    private int m_leftObject;
    /// <summary>
    /// Round used only to create result bubbles; it is created once and reused for rounds 1 and 3.
    /// </summary>
    private SmartMiniGameV2.DynamicRound bubbleRound;
    /// <summary>
    /// Set when the mermaid round finishes, or when a restore reports four multipliers, so the next
    /// round 1 skips the move_1 background scroll.
    /// </summary>
    private bool m_isAfterMermaid;
    /// <summary>
    /// Selection count from a restore message, applied to the restored star round.
    /// </summary>
    private int m_countSelections;
    private SmartMiniGameV2.RoundItem m_horseItem;
    public MiniGame15(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
      : base(1, 15, gameService, startParams, dispatcher, game, commonContentManager)
    {
    }

    /// <summary>
    /// Both return false; Create and CenterScene do the centering here.
    /// </summary>
    protected override bool NeedCenterStartScreen { get { return false; } }

    protected override bool NeedCenterRound { get { return false; } }

    /// <summary>
    /// Centers the scene on the game screen, then corrects its position for the slot coordinate
    /// system; Create applies the same two steps to the main scene.
    /// </summary>
    protected override SceneObject CenterScene(SceneObject scene)
    {
      Shared.Utils.CenterScene(scene, _game);
      Shared.Utils.FixSlotCoordinateSystemPosition(scene);
      return scene;
    }

    /// <summary>
    /// Outside the lobby, when the two selections differ and a round exists, the local item becomes
    /// touchable again and the user-selected one is locked.
    /// </summary>
    protected override void RollbackSelectionChanges(int userSelection, int localSelection)
    {
      if (m_isInLobby == false)
      {
        if (userSelection != localSelection && m_currentRound != null)
        {
          m_currentRound.GetItemByIndex(localSelection).IsTouchable = true;
          m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;
        }
      }
    }

    protected override string GetRoundPath()
    {
      return "bonus/round1/";
    }

    /// <summary>
    /// ProcessConfig must fill ItemsCount and the patterns before BuildMainSceneObject creates the
    /// items.
    /// </summary>
    public override void Create()
    {
      base.Create();
      ProcessConfig();
      var mainSceneObject = BuildMainSceneObject();
      if (mainSceneObject != null)
      {
        Shared.Utils.CenterScene(mainSceneObject, _game);
        Shared.Utils.FixSlotCoordinateSystemPosition(mainSceneObject);
        _rootScene.AddChild(mainSceneObject);
      }
      // The total win and pick count texts can appear several times under the table; all matches
      // are kept and updated together.
      m_table_item = Scene.FindById<SceneObject>(TABLE_ITEM_PATTERN);
      m_totalWinObjects = m_table_item.FindAllById<BitmapTextSceneObject>("TotalWinText");
      m_selectLeftObjects = m_table_item.FindAllById<BitmapTextSceneObject>("ProsesText");
    }

    /// <summary>
    /// A fresh game defers to the base class. A restored one rebuilds the round, total win,
    /// remaining picks and chosen item from _bonusStartGameMessage.
    /// </summary>
    public override void Start()
    {
      if (m_isMinigameRestored == false)
      {
        base.Start();
        return;
      }
      // ITEM_COLOR carries the lobby item index, defaulting to 0.
      var localSelection = _bonusStartGameMessage.GetAdditionalValue<int>("ITEM_COLOR", 0);
      _currRound = _bonusStartGameMessage.bonusRound;
      SetTotalWin(_bonusStartGameMessage.amount);
      m_leftObject = _bonusStartGameMessage.failsCount;
      // Earlier selections are counted from the icons list; null counts as none.
      m_countSelections = _bonusStartGameMessage.icons == null ? 0 : _bonusStartGameMessage.icons.Count;
      m_horseId = m_items[localSelection].Container.Id;
      m_horseItem = m_items[localSelection];
      // Every lobby item is locked. Unless the restore is still at round 0, every item other than
      // the horse is also hidden and removed.
      foreach (var item in m_items)
      {
        item.IsTouchable = false;
        if (item.Container.Id != m_horseId && _currRound != 0)
        {
          item.Container.Visible = false;
          Scene.RemoveChild(item.Container, ComponentRemoveMode.DestroyLater);
        }
      }

      // Round 0 means the lobby pick was made but not played out. It is replayed as a lobby
      // response built from the MULTIPLIERS values, starting at round 1.
      if (_currRound == 0)
      {
        _currRound++;
        _bonusStartGameMessage.icons = _bonusStartGameMessage.GetAdditionalValueList<int>("MULTIPLIERS").Select(x => (long)x).ToList();
        m_isMinigameRestored = false;
        ProcessLobbyResponse(_bonusStartGameMessage, localSelection);
        return;
      }
      m_isInLobby = false;
      SetLeftObjectCount(m_leftObject.ToString());
      // No picks left means the star round was finished, so play resumes at the following round.
      if (m_leftObject == 0)
      {
        _currRound++;
      }

      for (int i = 0; i < m_items.Count; i++)
      {
        if (i == localSelection && _currRound == 1)
        {
          m_horseItem.SetState("move");
        }
      }

      var multipliersCountAfterMermaid = _bonusStartGameMessage.GetAdditionalValueList<int>("MULTIPLIERS");
      if (multipliersCountAfterMermaid != null)
      {
        // Four multipliers marks a state reached after the mermaid round.
        m_isAfterMermaid = multipliersCountAfterMermaid.Count == 4;
      }
      GoToRound(_bonusStartGameMessage, _currRound);
      m_isMinigameRestored = false;
      // Odd star rounds use round1_bg_music and even rounds use bg_music.
      if (_currRound % 2 != 0)
      {
        _soundManager.Play("round1_bg_music");
      }
      else
      {
        _soundManager.Play("bg_music");
      }
    }

    /// <summary>
    /// Runs once when a single-choice round's finish animation ends. While the bonus is open it
    /// advances the round, from 2 to 3 or from 4 back to 1 through 0, with the horse playing
    /// after_mermaid then move. The next pick count is the chosen value, or the first positive icon
    /// when that is 0; icons [0, 5, 3] give 5, and First throws if none is positive. A CLOSED state
    /// finishes the game instead.
    /// </summary>
    private void FinishAnimationCompleted(object sender, EventArgs e)
    {
      m_currentRound.FinishAnimationCompleted -= FinishAnimationCompleted;
      var round = m_currentRound as SmartMiniGameV2.RoundWithOneChoice;
      if (m_response.bonusState != "CLOSED")
      {
        if (_currRound == 4)
        {
          _currRound = 0;
          m_isAfterMermaid = true;
          m_horseItem.Container.GetStateMachine().FindStateById<AbstractState>("after_mermaid").EnterAction.Done += () =>
          {
            m_horseItem.SetState("move");
          };
          m_horseItem.SetState("after_mermaid");
        }
        _currRound++;
        m_leftObject = round.SelecedValue;
        if (m_leftObject == 0)
        {
          m_leftObject = (int)m_response.icons.First(f => f > 0);
        }
        SetLeftObjectCount(m_leftObject.ToString());
        GoToRound(m_response, round.SelecedIndex);
      }
      else
      {
        Finish(new FinishResult(m_response.totalWin, m_response.totalbet, true), 2000);
      }
    }

    /// <summary>
    /// Controls are disabled first. A result reports the win and shows the finish screen after the
    /// delay; null requests closing at once.
    /// </summary>
    protected override void Finish(FinishResult result, double delay = 2000)
    {
      EnableControls(false);
      if (result != null)
      {
        OnGameFinished(result.totalWin);
        BuildDelayedAction(new DelayedAction(() => { ShowFinishScreen(result); }), delay);
      }
      else
      {
        FireCloseRequest(new CloseRequestEventArgs(null));
      }
    }

    /// <summary>
    /// Lobby tap handler: reports the tapped item's index, then unhooks and locks every lobby item
    /// so no second pick can follow.
    /// </summary>
    protected void ButtonOnUp(object sender, SmartMiniGameV2.TouchEventArgs e)
    {
      var item = sender as SmartMiniGameV2.RoundItem;
      OnItemSelected(m_items.IndexOf(item));
      foreach (var element in m_items)
      {
        element.ItemSelected -= ButtonOnUp;
        element.IsTouchable = false;
      }
    }

    protected override string GetFinishPath(int forRound, bool isWinning)
    {
      return "bonus/win/";
    }

    /// <summary>
    /// Disposed instances ignore responses. In the lobby the response reveals the prizes; in rounds
    /// 1 and 3 it shows one result bubble at the oldest queued star position; in rounds 2 and 4 it
    /// plays the chosen item's animation. The total win is updated for every handled response.
    /// </summary>
    protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
    {
      if (IsDisposed)
      {
        return;
      }
      if (m_isInLobby)
      {
        ProcessLobbyResponse(response, localSelection);
      }
      else
      {
        if (_currRound == 1 || _currRound == 3)
        {
          if (bubbles_positions.Count > 0 && bubbleRound != null)
          {
            var bubble = bubbleRound.CreateItem("bubble_item");
            bubble.Container.GetTransformModel().Position = bubbles_positions.Dequeue();
            bubble.NumberText = response.amount;
            bubble.OnStateEntered += BubbleAppered;
            bubble.SetState("show_result");
            Scene.AddChild(bubble.Container);
          }
          // Once no positions are queued and no picks remain, the star round ends. The round
          // number moves to 2 or 4, and the star round is disposed before GoToRound builds the
          // next step.
          if (bubbles_positions.Count == 0 && m_leftObject == 0)
          {
            _currRound++;
            m_currentRound.Dispose();
            GoToRound(response, localSelection);
            m_isMinigameRestored = false;
          }
        }
        else if (_currRound == 2 || _currRound == 4)
        {
          // FinishAnimationCompleted unhooks itself, so each response attaches it once.
          m_currentRound.FinishAnimationCompleted += FinishAnimationCompleted;
          m_currentRound.StartSelectedAnimation(localSelection, response);
        }
      }
      SetTotalWin(response.levelAmount);
    }

    /// <summary>
    /// Removes each bubble once it enters its state. When the last pick is spent and no bubbles are
    /// queued, and the round has already moved to 2 or 4, the horse moves right or left. GoToRound
    /// hooked MoveRight or MoveLeft to the end of that state.
    /// </summary>
    private void BubbleAppered(object sender, EventArgs eventArgs)
    {
      var bubble = sender as SmartMiniGameV2.RoundItem;
      bubble.OnStateEntered -= BubbleAppered;
      if (IsDisposed)
      {
        return;
      }
      if (Scene != null)
      {
        Scene.RemoveChild(bubble.Container, ComponentRemoveMode.DestroyLater);
      }
      if (m_leftObject == 0 && bubbles_positions.Count == 0 && m_horseItem != null)
      {
        if (_currRound == 2)
          m_horseItem.SetState("move_right");
        else if (_currRound == 4)
          m_horseItem.SetState("move_left");
      }
    }

    /// <summary>
    /// Gives every lobby item its prize from response.icons by index, so icons needs an entry per
    /// item. It plays the select state on the picked item and the lose state on the others. Only
    /// after the select state's enter action finishes are the other items removed, the picked item
    /// made the horse, the next round entered and its icon used as the pick count; icons [3, 5, 2]
    /// with selection 1 give 5 picks.
    /// </summary>
    void ProcessLobbyResponse(BonusLevelResponse response, int localSelection)
    {
      for (int i = 0; i < m_items.Count; i++)
      {
        m_table_item.StateMachine.SendEvent(new ParamEvent<string>(TABLE_INTRO_HIDE_PATTERN));
        var itemStateMachine = m_items[i].Container.GetStateMachine();
        m_items[i].NumberText = response.icons[i];
        if (i == localSelection)
        {
          itemStateMachine.FindStateById<AbstractState>(m_selectState).EnterAction.Done += () =>
          {
            foreach (var item in m_items)
            {
              if (m_items[localSelection] != item)
              {
                item.Container.SetIsTouchable(false);
                item.Container.Visible = false;
                Scene.RemoveChild(item.Container, ComponentRemoveMode.DestroyLater);
              }
            }
            m_horseId = m_items[localSelection].Container.Id;
            m_horseItem = m_items[localSelection];
            m_horseItem.SetState("move");
            GoToRound(response, localSelection);
            m_leftObject = (int)response.icons[localSelection];
            SetLeftObjectCount(m_leftObject.ToString());
          };
          m_items[i].SetState(m_selectState);
          _soundManager.Play("item");
        }
        else
        {
          m_items[i].SetState(m_nonSelectState);
        }
      }
    }

    /// <summary>
    /// Rounds 1 and 3 build a new star round from star.object and that round's config node. Rounds
    /// 2 and 4 wait for the horse's move animation, or on restore go straight into the
    /// single-choice round.
    /// </summary>
    protected override void GoToRound(BonusLevelResponse response, int localSelection)
    {
      base.GoToRound(response, localSelection);
      if (m_currentRound != null)
      {
        m_currentRound.RoundItemSelected -= RoundItemSelected;
      }

      if (_currRound == 1 || _currRound == 3)
      {
        maxCountDisplayedStar = 10;

        XmlNode configRound1Node = null;
        if (m_configFile != null)
        {
          configRound1Node = m_configFile.Root.Element("round" + _currRound);
        }

        if (bubbleRound == null)
        {
          bubbleRound = new SmartMiniGameV2.DynamicRound(_game, GetRoundPath() + "bubble.object", configRound1Node);
          bubbleRound.Create(_roundContentManager, response, _soundManager, _startParams);
        }

        var round = new SmartMiniGameV2.DynamicRound(_game, GetRoundPath() + "star.object", configRound1Node);

        // Star Y positions center on half the coordinate height and spread by up to a quarter of
        // it either way.
        m_centerScreen = (int)(0.5 * Shared.Utils.CoordinateSystem.Height);
        m_epsilon = (int)(m_centerScreen * 0.5);

        round.Create(_roundContentManager, response, _soundManager, _startParams);
        if (m_isMinigameRestored)
        {
          round.CountSelection = m_countSelections;
        }
        // The backgrounds and table state change only when the round defines a global state.
        if (!string.IsNullOrEmpty(round.GlobalState))
        {
          m_bg1 = Scene.FindById<SceneObject>("bg_2");
          m_bg2 = Scene.FindById<SceneObject>("bg_3");
          var state = round.GlobalState;
          if (_currRound == 1)
          {
            // The first pass scrolls both backgrounds with move_1. When bg_2 finishes,
            // GoToWayNeptune makes the round current, and when bg_3 finishes it continues with
            // move_2.
            if (m_isAfterMermaid == false)
            {
              m_bg1.StateMachine.SendEvent(new ParamEvent<string>("move_1"));
              m_bg2.StateMachine.SendEvent(new ParamEvent<string>("move_1"));
              m_bg1.StateMachine.FindStateById<AbstractState>("move_1").EnterAction.Done += () =>
              {
                GoToWayNeptune(round);
              };
              m_bg2.StateMachine.FindStateById<AbstractState>("move_1").EnterAction.Done += () =>
              {
                m_bg2.StateMachine.SendEvent(new ParamEvent<string>("move_2"));
              };
            }
            else
            {
              // Coming back from the mermaid round skips the move_1 scroll and sends mermaid_hide
              // to the table.
              m_isAfterMermaid = false;
              state = "mermaid_hide";
              GoToWayNeptune(round);
              m_bg2.StateMachine.SendEvent(new ParamEvent<string>("move_2"));
            }
          }
          else if (_currRound == 3)
          {
            // Round 3 scrolls the backgrounds with move_3. If picks remain, the horse plays
            // after_neptune and then move_back.
            m_currentRound = round;
            _soundManager.Play("round1_bg_music");
            m_bg1.StateMachine.SendEvent(new ParamEvent<string>("move_3"));
            m_bg2.StateMachine.SendEvent(new ParamEvent<string>("move_3"));
            if (m_leftObject > 0)
            {
              m_horseItem.Container.GetStateMachine().FindStateById<AbstractState>("after_neptune").EnterAction.Done += () => { m_horseItem.SetState("move_back"); };
              m_horseItem.SetState("after_neptune");
            }
          }
          m_table_item.StateMachine.SendEvent(new ParamEvent<string>(state));
        }
      }
      else
      {
        if (_currRound == 2)
        {
          // A restore enters the single-choice round at once, with an explicit table state, and
          // parks the horse in empty_state.
          if (m_isMinigameRestored)
          {
            GoToItemWithOneChoiseRound("neptune_round");
            m_horseItem.SetState("empty_state");
            return;
          }
          _soundManager.Stop("round1_bg_music");
          _soundManager.Play("bg_music");
          // Otherwise the round opens when the horse's move_right enter action finishes;
          // BubbleAppered sets that state.
          m_horseItem.Container.GetStateMachine().FindStateById<AbstractState>("move_right").EnterAction.Done += MoveRight;
        }
        else if (_currRound == 4)
        {
          // Same as round 2, using mermaid_round for a restore and move_left otherwise.
          if (m_isMinigameRestored)
          {
            GoToItemWithOneChoiseRound("mermaid_round");
            m_horseItem.SetState("empty_state");
            return;
          }
          _soundManager.Stop("round1_bg_music");
          _soundManager.Play("bg_music");
          m_horseItem.Container.GetStateMachine().FindStateById<AbstractState>("move_left").EnterAction.Done += MoveLeft;
        }
      }
    }

    /// <summary>
    /// Makes the star round current and listens for its selections, switches the music and clears
    /// the lobby flag so frame updates start spawning stars.
    /// </summary>
    private void GoToWayNeptune(SmartMiniGameV2.DynamicRound round)
    {
      _soundManager.Stop("bg_music");
      m_currentRound = round;
      m_currentRound.RoundItemSelected += RoundItemSelected;
      _soundManager.Play("round1_bg_music");
      m_bg1.StateMachine.SendEvent(new ParamEvent<string>("move_2"));
      m_isInLobby = false;
    }

    /// <summary>
    /// Both move handlers unhook themselves, detach every non-horse item in m_items from the table
    /// and open the single-choice round.
    /// </summary>
    private void MoveLeft()
    {
      m_horseItem.Container.GetStateMachine().FindStateById<AbstractState>("move_left").EnterAction.Done -= MoveLeft;
      foreach (var item in m_items)
      {
        if (item.Container.Id != m_horseId)
        {
          m_table_item.RemoveChild(item.Container, ComponentRemoveMode.DestroyLater);
          item.ItemSelected -= ButtonOnTouchUp;
        }
      }
      GoToItemWithOneChoiseRound();
    }

    private void MoveRight()
    {
      m_horseItem.Container.GetStateMachine().FindStateById<AbstractState>("move_right").EnterAction.Done -= MoveRight;
      foreach (var item in m_items)
      {
        if (item.Container.Id != m_horseId)
        {
          m_table_item.RemoveChild(item.Container, ComponentRemoveMode.DestroyLater);
          item.ItemSelected -= ButtonOnTouchUp;
        }
      }
      GoToItemWithOneChoiseRound();
    }

    /// <summary>
    /// Builds the single-choice round on the existing Scene, with the round's config node when a
    /// config file exists. The table gets the given state, or the round's global state when none is
    /// passed. m_items is cleared first, so stars from the previous round no longer count.
    /// </summary>
    private void GoToItemWithOneChoiseRound(string state = null)
    {
      XmlNode configRound = null;
      if (m_configFile != null)
      {
        configRound = m_configFile.Root.Element("round" + _currRound);
      }
      m_items.Clear();
      var round = new SmartMiniGameV2.RoundWithOneChoice(_game, GetRoundPath() + "scene.object", configRound) { Container = Scene, IsSceneInitialized = true };
      m_currentRound = round;
      if (string.IsNullOrEmpty(state))
      {
        state = m_currentRound.GlobalState;
      }
      m_table_item.StateMachine.SendEvent(new ParamEvent<string>(state));
      m_currentRound.Create(_roundContentManager, m_response, _soundManager, _startParams);
      m_currentRound.RoundItemSelected += RoundItemSelected;
    }

    /// <summary>
    /// While a star round is current, spawns one star when more than a second has passed since the
    /// last spawn and m_items is below the cap. Each star keeps its X but gets a random Y around
    /// m_centerScreen, and stays untouchable when no picks remain.
    /// </summary>
    protected override void OnBeforeUpdateFrame(float gameTime)
    {
      if (IsDisposed)
      {
        return;
      }
      base.OnBeforeUpdateFrame(gameTime);
      if ((m_isInLobby == false) && m_currentRound is SmartMiniGameV2.DynamicRound)
      {
        if (_game.TotalTime.TotalSeconds - m_currentTime > 1 && m_items.Count < maxCountDisplayedStar)
        {
          m_currentTime = _game.TotalTime.TotalSeconds;
          var item = (m_currentRound as SmartMiniGameV2.DynamicRound).CreateItem("star");
          item.ItemSelected += ButtonOnTouchUp;
          var counterItem = m_centerScreen + StaticRandom.Instance.Next(-m_epsilon, m_epsilon);
          item.Container.GetTransformModel().Position = new Vector2D(item.Container.GetTransformModel().Position.X, counterItem);
          m_items.Add(item);
          if (m_leftObject == 0)
          {
            item.IsTouchable = false;
          }
          m_table_item.AddChild(item.Container);
        }
      }
    }

    /// <summary>
    /// Writes the amount with comma separators to every total win text and scales each text with
    /// GetScale.
    /// </summary>
    private void SetTotalWin(double totalWin)
    {
      foreach (var text in m_totalWinObjects)
      {
        text.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(totalWin);
        text.TransformModel.Scale = GetScale(totalWin);
      }
    }
    private void SetLeftObjectCount(string leftCount)
    {
      foreach (var text in m_selectLeftObjects)
      {
        text.TextRenderer.Text = leftCount;
      }
    }
    /// <summary>
    /// Star tap handler: spends one pick, hides and unhooks the star and queues its position for
    /// the result bubble. With picks left, the horse plays jump_up when the star's Y is below
    /// m_centerScreen and jump_down otherwise. The jump goes left in round 3 and right otherwise,
    /// then the horse returns to its moving state. The last pick locks every item. The selection is
    /// reported with the round's CountSelection, which is then incremented.
    /// </summary>
    private void ButtonOnTouchUp(object sender, SmartMiniGameV2.TouchEventArgs e)
    {
      m_leftObject--;
      var sequenceState = new List<string>();
      var item = sender as SmartMiniGameV2.RoundItem;
      item.Container.Visible = false;
      item.IsTouchable = false;
      item.ItemSelected -= ButtonOnTouchUp;
      bubbles_positions.Enqueue(item.ButtonWorldPosion);
      if (m_leftObject == 0)
      {
        foreach (var startItem in m_items)
        {
          startItem.IsTouchable = false;
        }
      }
      else
      {
        if (m_centerScreen > item.ButtonWorldPosion.Y)
        {
          sequenceState.Add(_currRound == 3 ? "jump_up_left" : "jump_up_right");
        }
        else
        {
          sequenceState.Add(_currRound == 3 ? "jump_down_left" : "jump_down_right");
        }
        sequenceState.Add(_currRound == 3 ? "move_back" : "move");
        m_horseItem.SequenceState(sequenceState.ToArray());
      }
      _soundManager.Play("item_win");
      maxCountDisplayedStar++;
      SetLeftObjectCount(m_leftObject.ToString());
      var round = m_currentRound as SmartMiniGameV2.DynamicRound;
      OnItemSelected(round.CountSelection);
      round.CountSelection++;
    }

    /// <summary>
    /// Loads scene.object from the round path through a fresh managed content manager and builds it
    /// under the id root. It creates one RoundItem per configured item: with ItemPattern item{0},
    /// index 2 looks up item2, and PrizeTextPattern forms the prize text id the same way. Each item
    /// is hooked to ButtonOnUp.
    /// </summary>
    SceneObject BuildMainSceneObject()
    {
      _roundContentManager = CreateManagedContentManager(_game.Platform, _roundContentManager, this.GetPackageName());
      var builder = new SceneBuilder(_game, _roundContentManager);
      var sceneResource = _roundContentManager.Load<SceneResource>(GetRoundPath() + "scene.object");
      var scene = builder.BuildSceneObject<SceneObject>("root", sceneResource);
      _textTotalWin = scene.FindById<BitmapTextSceneObject>("totalwin.text");
      for (var i = 0; i < ItemsCount; ++i)
      {
        var itemIndex = FirstItemIndex + i;
        var item = new SmartMiniGameV2.RoundItem(scene.FindById<SceneObject>(String.Format(ItemPattern, itemIndex)), String.Format(PrizeTextPattern, itemIndex));
        item.ItemSelected += ButtonOnUp;
        m_items.Add(item);
      }
      return scene;
    }

    private int FirstItemIndex
    {
      get { return 0; }
    }

    /// <summary>
    /// Reads the intro section. Item entries set ItemsCount, ItemPattern and PrizeTextPattern by
    /// name; win and lose take the state of their first child. ItemsCount goes through int.Parse,
    /// so a non-numeric value throws, and unknown names or nodes are ignored.
    /// </summary>
    private void ProcessConfig()
    {
      var intro = m_configFile.Root.Element("intro");
      if (intro != null)
        foreach (var node in intro.Elements())
          switch (node.Name)
          {
            case "item":
              var value = node.Attribute("value");
              switch (node.Attribute("name"))
              {
                case "ItemsCount":
                  ItemsCount = int.Parse(value);
                  break;
                case "ItemPattern":
                  ItemPattern = value;
                  break;
                case "PrizeTextPattern":
                  PrizeTextPattern = value;
                  break;
              }
              break;
            case "win":
              m_selectState = node.Elements().First().Attribute("state");
              break;
            case "lose":
              m_nonSelectState = node.Elements().First().Attribute("state");
              break;
          }
    }

    /// <summary>
    /// After the base teardown, disposes every round item still listed and empties the list.
    /// </summary>
    public override void Destroy()
    {
      base.Destroy();
      foreach (var item in m_items)
      {
        item.Dispose();
      }
      m_items.Clear();


    }
    /// <summary>
    /// State names from the win and lose config nodes, played on the picked lobby item and on the
    /// others.
    /// </summary>
    protected string m_selectState;
    protected string m_nonSelectState;
  }
}
