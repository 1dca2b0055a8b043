/*
 * Drives a pick-one minigame popup. It shows the spin's minigame pool as the total win and reveals
 * a multiplier on each button. It ends by passing the multiplier, prize and pool to a callback.
 * PostInitialize fills the total-win text. InitializeComponents starts background sound once the
 * intro state's enter action is done, and it arms the start button so the scene gets its "game"
 * event once. Each pick plays one timed action sequence that marks the pressed button, flies a
 * copy and a particle to the total-win object and writes the server's progressive prize there. The
 * finish sequence reveals and dims the other buttons, waits, resets the background sound and calls
 * the WithWinPopup callback.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.Scatter;
using ZALVETIA.Machines.Slot;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Events;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using Evtero.Ext;
using Evtero.Utils;
using Slots.Common.Screen;
using System;
using Slots.Common.Utils.AnimatePropertyActions;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
  internal class Slot117MinigamePopup : ScatterMinigamePopupV3
  {
    private const int FLY_DURATION = 450;
    private const int PARTICLE_FLY_DURATION = 700;
    private const int SHOW_WIN_POPUP_DELAY = 3000;
    private const string WIN_STATE = "win";
    private const string DIMMED_STATE = "dimmed";
    private const string FLY_STATE = "fly";
    private const string DEFAULT_STATE = "default";
    private const string TOTAL_WIN_OBJECT = "total_win";
    private const string FLY_PARTICLE = "fly_particle";
    private const string FLY_OBJECT = "fly_object";
    private const string TOTAL_WIN_TEXT = "win_txt";
    private const string BG_SOUNDS = "bg_sounds";
    private const string PLAY_STATE = "play";
    private const string STARS_SOUNDS = "sounds_stars";
    private const string DOWN_STATE = "down";
    private const string PARTICLE_SOUND = "partkl_sound";
    private const string GlOW_STATE = "glow_loop";
    private const string START_GAME_BUTTON_ID = "start_btn";

    /// <summary>
    /// Run at the end of the finish sequence with multiplier, progressive prize and pool amount;
    /// while null, no win popup is requested.
    /// </summary>
    private Action<double, double, double> _winPopupAction;
    /// <summary>
    /// Pool size from the spin, kept so the finish sequence can hand it to the win popup.
    /// </summary>
    private double _winAmount;
    private ButtonNode _startGameButton;

    public Slot117MinigamePopup(ContainerNode node) : base(node)
    {

    }

    public override void PostInitialize(IScatterGameRequestor scatterGameRequest, SpinResult spinResult)
    {
      base.PostInitialize(scatterGameRequest, spinResult);

      // Runs after base.PostInitialize; this pool value stays on screen until a pick replaces it
      // with the progressive prize.
      _winAmount = spinResult.minigamePoolSize;
      BfSearch<BitmapTextNode>(TOTAL_WIN_TEXT).TextRenderer.Text = _winAmount.ToCommaSeparatedString();
    }

    protected override void InitializeComponents()
    {
      base.InitializeComponents();
      var introState = (_sceneObject as ControlNode).StateMachine.FindStateById("intro");
      // Assigned null first so the lambda can refer to itself and unsubscribe, which makes
      // background sound start only on the first completion of the intro enter action.
      Action onIntroDone = null;
      onIntroDone = () =>
      {
        introState.EnterAction.Done -= onIntroDone;
        PlayBgSounds();
      };
      introState.EnterAction.Done += onIntroDone;
      _startGameButton = FindById<ButtonNode>(START_GAME_BUTTON_ID);
      _startGameButton.TouchEvent += StartGame;
    }

    private void StartGame(ControlNode sceneObject, AbstractTouchEvent e)
    {
      // Unsubscribing and disabling together make repeated touches post the "game" event only
      // once.
      _startGameButton.TouchEvent -= StartGame;
      _startGameButton.Disabled = true;

      _sceneObject.PostStateMachineEvent("game");
    }

    private void PlayBgSounds()
    {
      BfSearch<ControlNode>(BG_SOUNDS).PostStateMachineEvent(PLAY_STATE);
    }

    protected override Task ProcessButtonClickAsync(ScatterResponse result)
    {
      // The pressed button's place in Buttons is the index into ScatterInfos and also selects the
      // matching glow_N node, so PressedButton must be one of Buttons.
      var _current = Buttons.IndexOf(PressedButton);
      var multiplier = result.ScatterInfos[_current].ProgressiveMultiplier;
      SetButtonText(PressedButton, $"X{multiplier}");

      var particle = BfSearch<ControlNode>(FLY_PARTICLE);
      var fly_object = BfSearch<ControlNode>(FLY_OBJECT);
      fly_object.BfSearch<BitmapTextNode>("win_text").TextRenderer.Text = $"X{multiplier}";
      var totalWin = BfSearch<ControlNode>(TOTAL_WIN_OBJECT);

      var starsSounds = BfSearch<ControlNode>(STARS_SOUNDS);

      var particleSound = BfSearch<ControlNode>(PARTICLE_SOUND);
      var glow = BfSearch<ControlNode>($"glow_{_current}");
      var starGlow = BfSearch<ControlNode>("star_glow");
      // Steps run in order. First the glow starts, then the sequence waits out the button's win
      // state and plays win on the stars sound and the button. Next it snaps particle, copy and
      // star glow onto the button in 10 ms, starts their fly states and waits 50 ms. Then the copy
      // shrinks from 1 to 0.5 over 450 ms while flying and is hidden, and the particle flies for
      // 700 ms. The prize is shown, both are reset, and the task completes after the total-win
      // state's length.
      return StartActionAsync(new SequenceInterval(
        new FuncIntervalAction(() =>
        {
          glow.PostStateMachineEvent(GlOW_STATE);
          starsSounds.PostStateMachineEvent(DOWN_STATE);
        }), 
        new EmptyIntervalAction(PressedButton.FindStateDuration(WIN_STATE)),
        new FuncIntervalAction(() =>
        {
          starsSounds.PostStateMachineEvent(WIN_STATE);
          PressedButton.PostStateMachineEvent(WIN_STATE);
        }),
        new ParallelInterval(
          new MoveToObjectV3(particle, PressedButton) { DurationInMilliseconds = 10 }
            .WithInterpolateFunction(Vector2D.LinearInterpolation),
          new MoveToObjectV3(fly_object, PressedButton) { DurationInMilliseconds = 10 }
            .WithInterpolateFunction(Vector2D.LinearInterpolation),
          new MoveToObjectV3(starGlow, PressedButton) { DurationInMilliseconds = 10 }
            .WithInterpolateFunction(Vector2D.LinearInterpolation)),
        new FuncIntervalAction(() =>
        {
          starGlow.PostStateMachineEvent(WIN_STATE);
          particle.PostStateMachineEvent(FLY_STATE);
          fly_object.PostStateMachineEvent(FLY_STATE);
          particleSound.PostStateMachineEvent(PLAY_STATE);
        }),
        new EmptyIntervalAction(50),
        new ParallelInterval(
          new SequenceInterval(
            new ParallelInterval(
              new MoveToObjectV3(fly_object, BfSearch<ControlNode>(TOTAL_WIN_OBJECT))
                {DurationInMilliseconds = FLY_DURATION}.WithInterpolateFunction(Vector2D.LinearInterpolation),
              new ScaleAction(fly_object, FLY_DURATION, new Vector2D(1, 1), new Vector2D(0.5f, 0.5f))),
            new FuncIntervalAction(() =>
            {
              // Hidden once the copy has reached the total-win object and finished shrinking; its
              // state is reset to default in the next step.
              fly_object.Visible = false;
            })),
          new MoveToObjectV3(particle, BfSearch<ControlNode>(TOTAL_WIN_OBJECT))
            {DurationInMilliseconds = PARTICLE_FLY_DURATION}.WithInterpolateFunction(Vector2D.LinearInterpolation)
        ){DurationInMilliseconds = FLY_DURATION},
        new FuncIntervalAction(() =>
        {
          totalWin.PostStateMachineEvent(WIN_STATE);
          // The pool shown since PostInitialize is replaced here by the server's progressive
          // prize.
          totalWin.BfSearch<BitmapTextNode>(TOTAL_WIN_TEXT).TextRenderer.Text = 
            StringFormater.StringSeparatedByCommaFromNumber(result.ProgressivePrize);
          particle.PostStateMachineEvent(DEFAULT_STATE);
          fly_object.PostStateMachineEvent(DEFAULT_STATE);
        }),
        new EmptyIntervalAction(totalWin.FindStateDuration(WIN_STATE))));
    }

    protected override async Task ProcessFinishSequenceAsync(ScatterResponse clickResult, int selectedIndex)
    {
      // Each button other than the picked one gets its multiplier from ScatterInfos at the same
      // index and is dimmed; the picked button keeps the text set during the click sequence.
      for (int i = 0; i < Buttons.Count; i++)
        if (i != selectedIndex)
        {
          SetButtonText(Buttons[i], $"X{clickResult.ScatterInfos[i].ProgressiveMultiplier}");
          Buttons[i].PostStateMachineEvent(DIMMED_STATE);
        }

      // The 3000 ms pause leaves the revealed multipliers on screen before the background sound is
      // reset and the win popup is requested.
      await GameTimer.Wait(SHOW_WIN_POPUP_DELAY);
      BfSearch<ControlNode>(BG_SOUNDS).PostStateMachineEvent(DEFAULT_STATE);
      ShowWinPopup(clickResult.ScatterInfos[selectedIndex].ProgressiveMultiplier,
        clickResult.ProgressivePrize, _winAmount);
    }

    /// <summary>
    /// Returns this for chaining; the callback is read only when the finish sequence ends, so it
    /// can be set at any time before that.
    /// </summary>
    public Slot117MinigamePopup WithWinPopup(Action<double, double, double> winPopup)
    {
      _winPopupAction = winPopup;
      return this;
    }

    private void ShowWinPopup(double multiplier, double progressivePrize, double winAmount)
    {
      _winPopupAction?.Invoke(multiplier, progressivePrize, winAmount);
    }

    private void SetButtonText(ButtonNode btn, string text)
    {
      // Every bitmap text under the button gets the same value, so all of its text layers match.
      foreach (var x in btn.FindByType<BitmapTextNode>())
        x.TextRenderer.Text = text;
    }
  }
}
