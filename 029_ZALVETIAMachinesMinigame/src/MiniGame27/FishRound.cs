/*
 * A fish-picking bonus round. Each pick either adds a prize or, with a zero amount, ends the
 * round, and a light and a hole glide from the previous pick's placeholder to the new one. Create
 * loads the light's movement actions. StartSelectedAnimation queues each pick's animation on the
 * lose state's enter action and, when the minigame is finished, queues a standalone finish
 * animation after it. The private overload runs executor context 4 for a win or context 0 for a
 * zero amount, and it passes the light-and-hole move in as the "lightAnim" runtime action. When
 * the hole's move is done, the total win is updated and, on a zero amount, the remaining fish are
 * dimmed. Restore replays saved picks through the same queue, and m_prevSelection and m_holeAction
 * carry state from one pick to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Core;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Xml;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.MiniGame27
{
  public class FishRound : RoundWithPicks
  {
    /// <summary>
    /// -1 means nothing has been picked yet, so the first light move starts and ends at the current
    /// pick's placeholder.
    /// </summary>
    private int m_prevSelection = -1;
    private const string Round1Path = "bonus/round1/";
    private SceneObject m_light;
    private EmptyIntervalAction actionStartFinishAntimation;
    private ActionActivator activatorStartFinishAntimation;
    private EmptyIntervalAction actionOnFinishAnimationCompleted;
    private ActionActivator activatorOnFinishAnimationCompleted;
    private ActionActivator m_actvr;
    private SequenceInterval m_abstractIntervalAction;
    /// <summary>
    /// Created on the first move and reused afterwards, with its duration and endpoints refreshed
    /// for each pick.
    /// </summary>
    private InterpolateIntervalAction<Vector2D> m_holeAction;
    /// <summary>
    /// These handlers are kept in fields so the Done handler can unsubscribe them after each move,
    /// which stops handlers from piling up across picks.
    /// </summary>
    private Action holeDelegateDone;
    private Action<Vector2D> holeDelegateValueChanged;

    public FishRound(SlotsGame game, string path, XmlNode config, int roundId = 1)
      : base(game, path, config, roundId)
    {
    }

    public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
    {
      base.Create(contentManager, response, soundManager, startParams);
      this.m_light = this.m_scene.FindById<SceneObject>("light");
      // Loads the light's movement actions onto the light object, then "default" puts it in its
      // starting state. GetCorrectLightActions later takes the first of these actions as a
      // move-then-place sequence.
      ActionsResource action = this.m_contentManager.Load<ActionsResource>("bonus/round1/lightMove.anim");
      new SceneBuilder((Evtero.Game) this.m_game, this.m_contentManager).LoadActions(this.m_light, action);
      this.m_light.StateMachine.SendEvent((Event) new ParamEvent<string>("default"));
    }

    public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
    {
      // levelAmount is this pick's prize, while response.amount is the running total that is
      // passed on for the total-win update.
      double amount = response.levelAmount;
      // Touch is turned off before anything is queued, so no further pick can arrive while the
      // last pick and the finish animation play.
      if (isMinigameFinished)
        this.SetRoundTouchable(false);
      AbstractState loseState = (AbstractState) this.m_scene.FindById<SceneObject>("loseAnim").StateMachine.FindStateById("loseAnim_state");
      // The full icon list is passed twice: as the revealed list, whose last entry is the value
      // shown, and as the whole board used for dimming.
      this.m_queueAnimationManager.AddToQueue((Action) (() => this.StartSelectedAnimation(response.icons.ToList<long>(), response.icons, selection, amount, response.amount)), loseState.EnterAction);
      if (!isMinigameFinished)
        return;
      // Queued after the pick animation, so the finish sequence plays only once the last reveal is
      // done.
      this.m_queueAnimationManager.AddToQueue((Action) (() => this.StartFinishAntimation(selection, response)), ActionType.STANDALONE);
    }

    private void StartSelectedAnimation(List<long> icons, List<long> allicons, int selection, double amount, double totalAmount)
    {
      object[] parameters;
      // A positive amount is a win: the item is disabled, the picks counter drops by one, and
      // context 4 runs. A zero amount leaves the counter alone and uses context 0.
      if (amount > 0.0)
      {
        this.m_items[selection].Enable = false;
        --this.m_picksAvailable;
        this.SetPicksCounter(this.m_picksAvailable);
        parameters = this.m_configReader.executorContexts[4].GetParameters(selection, amount);
        // The second executor parameter is replaced with the formatted value of the newest
        // revealed icon.
        parameters[1] = (object) StringFormater.StringSeparatedByCommaFromNumber((double) icons.Last<long>());
        ParallelInterval lightActions = this.GetCorrectLightActions(this.m_prevSelection, selection, allicons, amount, totalAmount);
        ((AbstractAction) lightActions).Done += (Action) (() => this.SoundManager.Play("item_showdown", false, false));
        this.m_light.StateMachine.SendEvent((Event) new ParamEvent<string>("show"));
        // The current pick's light move replaces any earlier "lightAnim" entry, so the executor
        // animates this pick's path.
        if (!this.m_configReader.executorContexts[4].RuntimeActions.ContainsKey("lightAnim"))
          this.m_configReader.executorContexts[4].RuntimeActions.Add("lightAnim", (AbstractAction) lightActions);
        else
          this.m_configReader.executorContexts[4].RuntimeActions["lightAnim"] = (AbstractAction) lightActions;
        this.m_executorStates.Execute(this.Scene, this.m_configReader.executorContexts[4].MethodName, parameters, this.m_configReader.executorContexts[4].RuntimeActions, (object) null);
      }
      else
      {
        this.m_items[selection].Enable = false;
        parameters = this.m_configReader.executorContexts[0].GetParameters(selection, amount);
        // The handler removes itself on the first ExecuteEnded, so the zero-amount path calls
        // OnFinishAnimationCompleted once per subscription.
        this.m_executorStates.OnExecuteEnded += new EventHandler<ExecuteArgs>(this.MExecutorStatesOnOnExecuteEnded);
        ParallelInterval lightActions = this.GetCorrectLightActions(this.m_prevSelection, selection, allicons, amount, totalAmount);
        ((AbstractAction) lightActions).Done += (Action) (() => this.SoundManager.Play("item_goldfish_swim", false, false));
        this.m_light.StateMachine.SendEvent((Event) new ParamEvent<string>("show"));
        // In this path the entry is added only when it is missing; an existing entry is left as it
        // is.
        if (!this.m_configReader.executorContexts[0].RuntimeActions.ContainsKey("lightAnim"))
          this.m_configReader.executorContexts[0].RuntimeActions.Add("lightAnim", (AbstractAction) lightActions);
        this.m_executorStates.Execute(this.Scene, this.m_configReader.executorContexts[0].MethodName, parameters, this.m_configReader.executorContexts[0].RuntimeActions, (object) null);
        this.SoundManager.Play("item_goldfish_showdown", false, false);
      }
      // Remembered so the next pick's light starts where this one ended.
      this.m_prevSelection = selection;
    }

    protected override void OnRoundItemSelected(int selection = -1)
    {
      Round.Log.Debug(string.Format("FakePicksAvailable {0}", (object) this.FakePicksAvailable), null);
      // A negative selection is ignored, and so is any pick made while FakePicksAvailable is below
      // zero.
      if (selection < 0 || this.FakePicksAvailable < 0)
        return;
      this.m_selectedItemIndexes.Add(selection);
      // The item becomes untouchable straight away, so the same fish cannot be picked twice.
      this.GetItemByIndex(selection).IsTouchable = false;
      this.FireRoundItemSelected(selection);
      this.SoundManager.Play("item_click", false, false);
    }

    /// <summary>
    /// Aims the light's move and place actions and a hole interpolation at the same start and end
    /// points, and returns them as one parallel action so both travel together.
    /// </summary>
    private ParallelInterval GetCorrectLightActions(int prevSelection, int curSelection, List<long> icons, double amount, double totalAmount)
    {
      // Assumes the light's first action is a sequence whose child 0 is the move interpolation and
      // whose child 1 is the discrete placement.
      SequenceInterval lightSequence = (SequenceInterval) this.m_light.Actions.Values.First();
      InterpolateIntervalAction<Vector2D> moveAction = (InterpolateIntervalAction<Vector2D>) lightSequence.ChildActions[0];
      DiscreteIntervalAction<Vector2D> placeAction = (DiscreteIntervalAction<Vector2D>) lightSequence.ChildActions[1];
      // Example: with prevSelection -1 and curSelection 3, both points are item3_placeholder, so
      // the move has zero length.
      Vector2D startPosition = this.GetPlaceHolderPosition(prevSelection < 0 ? curSelection : prevSelection);
      Vector2D endPosition = this.GetPlaceHolderPosition(curSelection);
      moveAction.StartValue = startPosition;
      moveAction.EndValue = endPosition;
      placeAction.StartValue = endPosition;
      SceneObject hole = this.m_scene.FindById<SceneObject>("hole");
      // The hole reuses the light move's duration and linear interpolation, which keeps the hole
      // in step with the light.
      if (this.m_holeAction == null)
        this.m_holeAction = new InterpolateIntervalAction<Vector2D>().WithParameters((float) moveAction.DurationInMilliseconds, startPosition, endPosition, new Func<Vector2D, Vector2D, float, Vector2D>(Vector2D.LinearInterpolation));
      else
      {
        this.m_holeAction.DurationInMilliseconds = moveAction.DurationInMilliseconds;
        this.m_holeAction.StartValue = startPosition;
        this.m_holeAction.EndValue = endPosition;
      }
      // A new closure is built on every call around this call's hole lookup, and it is subscribed
      // for this move only.
      this.holeDelegateValueChanged = (Action<Vector2D>) (a => hole.TransformModel.Position = a);
      this.m_holeAction.ValueChange += this.holeDelegateValueChanged;
      // When the hole arrives, the handler stops tracking position, resets the hole to "default"
      // and pushes totalAmount, cut to a long, as the new total win. On a zero amount it dims the
      // fish, then it removes itself.
      this.holeDelegateDone = (Action) (() =>
      {
        this.m_holeAction.ValueChange -= this.holeDelegateValueChanged;
        hole.StateMachine.SendEvent((Event) new ParamEvent<string>("default"));
        BonusLevelResponse bonusLevelResponse = new BonusLevelResponse();
        bonusLevelResponse.amount = (long) totalAmount;
        this.UpdateTotalWin(bonusLevelResponse);
        if (amount == 0.0)
          this.SetDimmedFish(icons, curSelection);
        ((AbstractAction) this.m_holeAction).Done -= this.holeDelegateDone;
      });
      ((AbstractAction) this.m_holeAction).Done += this.holeDelegateDone;
      // The hole is shown before the parallel move is returned and started.
      hole.StateMachine.SendEvent((Event) new ParamEvent<string>("show"));
      return new ParallelInterval((AbstractIntervalAction) lightSequence, (AbstractIntervalAction) this.m_holeAction);
    }

    private Vector2D GetPlaceHolderPosition(int selection)
    {
      // Any negative index falls back to the fixed point (40, 40) instead of a placeholder lookup.
      if (selection < 0)
        return new Vector2D(40f, 40f);
      // Example: selection 2 looks up "item2_placeholder".
      string id = string.Format("item{0}_placeholder", (object) selection);
      return this.m_scene.FindById<SceneObject>(id).TransformModel.Position;
    }

    protected override RoundItem CreateRoundItem(int i)
    {
      RoundItem roundItem = base.CreateRoundItem(i);
      // Items start untouchable. In the code shown, only Restore's last queued step turns unpicked
      // items touchable again.
      roundItem.IsTouchable = false;
      return roundItem;
    }

    private void SetDimmedFish(List<long> icons, int userSelection)
    {
      Round.Log.Debug(string.Format("Response selection: {0}", (object) userSelection), null);
      // Indexes m_items with the icon index, so m_items needs at least icons.Count entries.
      for (int index = 0; index < icons.Count; ++index)
      {
        RoundItem roundItem = this.m_items[index];
        long icon = icons[index];
        GameComponent shineArea = roundItem.Container.FindById<SceneObject>("shineArea");
        if (shineArea != null)
          shineArea.Visible = false;
        // Example: with icons [200, 0, 0] and userSelection 1, index 2 gets the gold-fish dimmed
        // scene. Index 0 shows 200 in the "dimmed" state if it is still enabled. Index 1 was
        // disabled when picked, so it falls through both branches.
        if (icon == 0L && userSelection != index && (this.RoundId == 1 || this.RoundId == 2))
        {
          Round.Log.Debug(string.Format("Gold fish index: {0}", (object) index), null);
          // Round 1 uses the round1 gold-fish scene and round 2 uses the round2 one; the condition
          // above limits this branch to those two rounds.
          SceneObject dimmedScene = new SceneBuilder((Evtero.Game) this.Game, this.m_contentManager).BuildSceneObject<SceneObject>("root", this.RoundId == 1 ? this.m_contentManager.Load<SceneResource>("bonus/round1/goldFishDimmedScene") : this.m_contentManager.Load<SceneResource>("bonus/round2/goldenFishDimmedScene"));
          GameComponent item = this.m_scene.FindById<SceneObject>(string.Format("item{0}", (object) index));
          dimmedScene.DrawOrder = item.DrawOrder;
          // The dimmed scene is added to the scene only if it is not already a child.
          if (!this.m_scene.GetChildren().Contains(dimmedScene))
            this.m_scene.AddChild(dimmedScene);
          // Sends an event named after the item id to the dimmed scene's state machine.
          dimmedScene.StateMachine.SendEvent((Event) new ParamEvent<string>(string.Format("item{0}", (object) index)));
          Utils.SetVisibility(item, false);
          SceneObject hole = this.m_scene.FindById<SceneObject>("hole");
          // The draw order is then moved to the hole's, and the hole is hidden.
          dimmedScene.DrawOrder = hole.DrawOrder;
          Utils.SetVisibility((GameComponent) hole, false);
        }
        else if (roundItem.Enable)
        {
          roundItem.NumberText = (double) icons[index];
          roundItem.SetState("dimmed");
        }
      }
      // After the board is dimmed, the light and hole are hidden as well.
      this.HideLightHoleResources();
    }

    private void HideLightHoleResources()
    {
      // RoundId 1 loads the round1 resource, and every other round loads the round2 resource.
      SceneResource resource = this.RoundId == 1 ? this.m_contentManager.Load<SceneResource>("bonus/round1/goldFishDimmedScene") : this.m_contentManager.Load<SceneResource>("bonus/round2/goldenFishDimmedScene");
      SceneObject dimmedScene = new SceneBuilder((Evtero.Game) this.Game, this.m_contentManager).BuildSceneObject<SceneObject>("root", resource);
      dimmedScene.DrawOrder = this.m_light.DrawOrder;
      if (!this.m_scene.GetChildren().Contains(dimmedScene))
        this.m_scene.AddChild(dimmedScene);
      Utils.SetVisibility((GameComponent) this.m_light, false);
      SceneObject hole = this.m_scene.FindById<SceneObject>("hole");
      dimmedScene.DrawOrder = hole.DrawOrder;
      Utils.SetVisibility((GameComponent) hole, false);
    }

    public override void StartFinishAntimation(int selection, BonusLevelResponse response)
    {
      // A 3000 ms empty interval, driven by the game's frame pulse, acts as a timer that calls
      // OnFinishAnimationCompleted when it expires.
      this.actionOnFinishAnimationCompleted = new EmptyIntervalAction(0)
      {
        DurationInMilliseconds = 3000
      };
      this.activatorOnFinishAnimationCompleted = new ActionActivator(((Evtero.Game) this.m_game).FramePulse, null)
      {
        Action = (AbstractAction) this.actionOnFinishAnimationCompleted
      };
      ((AbstractAction) this.actionOnFinishAnimationCompleted).Done += new Action(this.OnFinishAnimationCompleted);
      this.activatorOnFinishAnimationCompleted.Start();
      // The timer is started before the base finish animation, so the 3000 ms count begins right
      // away.
      base.StartFinishAntimation(selection, response);
      this.SetDimmedFish(response.icons.ToList<long>(), selection);
      SceneObject sceneObject = this.m_scene.FindById<SceneObject>("dimmed");
      // If there is no "dimmed" object, the method stops after dimming the fish.
      if (sceneObject == null)
        return;
      sceneObject.StateMachine.SendEvent((Event) new ParamEvent<string>("hide"));
    }

    private void MExecutorStatesOnOnExecuteEnded(object sender, ExecuteArgs executeArgs)
    {
      // The handler unsubscribes itself first, so later executor runs do not trigger the
      // completion again.
      this.m_executorStates.OnExecuteEnded -= new EventHandler<ExecuteArgs>(this.MExecutorStatesOnOnExecuteEnded);
      this.OnFinishAnimationCompleted();
    }

    public override void Restore(BonusLevelResponse mBonusStartGameMessage)
    {
      Func<int, long> toLong = (Func<int, long>) (x => (long) x);
      List<long> listIcons = new List<long>();
      List<object> selectedIndexes = new List<object>();
      // When the flag is true, icons come from the response and are indexed by pick order.
      // Otherwise they come from RESTORE_ICONS and are indexed by item position.
      bool userChoiceInNewLevel = mBonusStartGameMessage.GetAdditionalValue<bool>("USER_CHOISE_IN_NEW_LEWEL", false);
      List<long> bonusIcons = userChoiceInNewLevel ? mBonusStartGameMessage.icons.ToList<long>() : ((IEnumerable<int>) mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS")).Select<int, long>(toLong).ToList<long>();
      List<int> choises = mBonusStartGameMessage.userChoices.ToList<int>();
      // The count is the remaining BONUS_ROUND value plus the picks already made, so the counter
      // can count down again during the replay.
      int picksCount = mBonusStartGameMessage.GetAdditionalValue<int>("BONUS_ROUND", 0) + choises.Count;
      double totalAmount = mBonusStartGameMessage.amount;
      // The replayed picks are taken off the total so each queued step can add its value back.
      // Example: amount 1000, choices [2, 5] and RESTORE_ICONS values 300 and 200 at those
      // positions give a starting total of 500.
      if (bonusIcons.Any<long>())
      {
        if (userChoiceInNewLevel)
        {
          totalAmount -= (double) bonusIcons.Sum();
        }
        else
        {
          double choicesSum = 0.0;
          foreach (int choice in choises)
            choicesSum += (double) bonusIcons[choice];
          totalAmount -= choicesSum;
        }
      }
      this.UpdateTotalWin(new BonusLevelResponse()
      {
        amount = (long) totalAmount
      });
      // With the flag false, the count is lowered by one before the counter is shown.
      if (!userChoiceInNewLevel)
        --picksCount;
      // Picked items are blocked at once, before their replay animations run.
      foreach (int index in choises)
        this.m_items[index].IsTouchable = false;
      this.SetPicksCounter(picksCount);
      int count = choises.Count;
      // sum starts at the reduced total, and each queued step adds its icon, so the total climbs
      // back to the saved amount.
      double sum = totalAmount;
      for (int i = 0; i < count; ++i)
      {
        int selectedIndex = choises[i];
        // With the flag set, i indexes the response icons; otherwise selectedIndex indexes
        // RESTORE_ICONS.
        long icon = userChoiceInNewLevel ? bonusIcons[i] : bonusIcons[selectedIndex];
        selectedIndexes.Add((object) selectedIndex);
        AbstractState loseState = (AbstractState) this.m_scene.FindById<SceneObject>("loseAnim").StateMachine.FindStateById("loseAnim_state");
        this.m_queueAnimationManager.AddToQueue((Action) (() =>
        {
          double iconAmount = double.Parse(icon.ToString());
          sum += iconAmount;
          this.SetPicksCounter(picksCount);
          listIcons.Add(icon);
          this.StartSelectedAnimation(listIcons, bonusIcons.ToList<long>(), selectedIndex, iconAmount, sum);
          --picksCount;
        }), loseState.EnterAction);
        // A zero icon ends the round, so the finish animation is queued right after that pick's
        // replay.
        if (int.Parse(icon.ToString()) == 0)
          this.m_queueAnimationManager.AddToQueue((Action) (() => this.StartFinishAntimation(selectedIndex, mBonusStartGameMessage)), ActionType.STANDALONE);
        // On the last pick, a final step makes every item touchable except the ones already
        // chosen.
        if (i == count - 1)
          this.m_queueAnimationManager.AddToQueue((Action) (() =>
          {
            for (int index = 0; index < this.m_items.Count; ++index)
              this.m_items[index].IsTouchable = !choises.ToList<int>().Cast<int>().ToList<int>().Contains(index);
          }), ActionType.STANDALONE);
      }
    }

    /// <summary>
    /// Ends each activator or action that is still set and clears its field, then runs the base
    /// Dispose.
    /// </summary>
    public override void Dispose()
    {
      if (this.m_actvr != null)
      {
        this.m_actvr.End();
        this.m_actvr = (ActionActivator) null;
      }
      if (this.activatorStartFinishAntimation != null)
      {
        this.actionStartFinishAntimation.End();
        this.actionStartFinishAntimation = (EmptyIntervalAction) null;
      }
      if (this.activatorOnFinishAnimationCompleted != null)
      {
        this.activatorOnFinishAnimationCompleted.End();
        this.activatorOnFinishAnimationCompleted = (ActionActivator) null;
      }
      if (this.activatorOnFinishAnimationCompleted != null)
      {
        this.activatorOnFinishAnimationCompleted.End();
        this.activatorOnFinishAnimationCompleted = (ActionActivator) null;
      }
      if (this.activatorStartFinishAntimation != null)
      {
        this.activatorStartFinishAntimation.End();
        this.activatorStartFinishAntimation = (ActionActivator) null;
      }
      if (this.m_abstractIntervalAction != null)
      {
        this.m_abstractIntervalAction.End();
        this.m_abstractIntervalAction = (SequenceInterval) null;
      }
      if (this.m_holeAction != null)
      {
        this.m_holeAction.End();
        this.m_holeAction = (InterpolateIntervalAction<Vector2D>) null;
      }
      base.Dispose();
    }
  }
}
