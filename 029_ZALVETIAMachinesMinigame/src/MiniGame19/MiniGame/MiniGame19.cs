/*
 * Runs a two-stage pick bonus: a lobby intro round whose pick leads to a fail-limited level round,
 * or a direct jump to that round when the session is restored. Create builds the intro and
 * subscribes RoundItemSelected. ProcessResponse attaches the finish handlers before starting the
 * pick animation, and FinishLobbyRound then calls GoToRound with the stored response. GoToRound
 * replaces m_currentRound with a new ConcreteRoundWithFail, disposes the previous round, and
 * switches the background music to the chosen level's track.
 */
using ZALVETIA.Machines.Minigame.MiniGameProt;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using MinigameEngine.Core.Messaging;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene.V2;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame19.MiniGame
{
  public class MiniGame19 : SmartMiniGamePluginV2
  {
    #region Construct and Destruct

    public MiniGame19(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
      : base(1, 19, gameService, startParams, dispatcher, game, commonContentManager)
    {
    }

    #endregion

    protected override bool NeedCenterStartScreen => false;

    public override void Create()
    {
      base.Create();

      // The intro is built only on a fresh start whose response has no zIcons; a restored session
      // skips it and goes straight to the round picked earlier.
      if (!m_isMinigameRestored && m_response.zIcons == null)
      {
        var roundTemplate = m_configFile?.Root.Element("intro");

        m_currentRound = new LobbyRound(_game, "bonus/intro/scene.object", roundTemplate, 1);
        m_currentRound.Create(_roundContentManager, m_response, _soundManager, _startParams);

        m_currentRound.RoundItemSelected += RoundItemSelected;
        _rootScene.AddChild(m_currentRound.Scene);

        _soundManager.Play("intro_bg_music");
      }
      else
      {
        if (m_isMinigameRestored)
          GoToRound(_bonusStartGameMessage, _bonusStartGameMessage.userSelection);
      }
    }

    protected override void RollbackSelectionChanges(int userSelection, int localSelection)
    {
      // Nothing is undone when the round ignores user selection or both indexes match; otherwise
      // the locally picked item is made touchable again and the server's item is locked.
      if (m_currentRound != null && (!m_currentRound.IgnoreUserSelection && userSelection != localSelection))
      {
        m_currentRound.GetItemByIndex(localSelection).IsTouchable = true;
        m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;
      }
    }

    protected override string GetRoundPath()
    {
      return "bonus/intro/";
    }

    protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
    {
      // Handlers are attached before StartSelectedAnimation so they are in place when
      // FinishAnimationCompleted is raised; a lobby pick leads on to the level round.
      if (m_currentRound is LobbyRound)
      {
        m_currentRound.FinishAnimationCompleted += FinishLobbyRound;
      }

      if (m_isMinigameFinished)
      {
        m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
      }

      m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
    }

    private void FinishLobbyRound(object sender, System.EventArgs eventArgs)
    {
      // Detaches itself first so the transition runs once per lobby finish.
      m_currentRound.FinishAnimationCompleted -= FinishLobbyRound;
      GoToRound(m_response, m_response.userSelection);
    }

    protected override void PlayFinishSound(FinishResult result)
    {
      _soundManager.Stop($"round{_currRound}_bg_music");
      _soundManager.Play("finalPopup");
    }

    protected override void GoToRound(BonusLevelResponse response, int localSelection)
    {
      XmlNode roundTemplate = null;
      // The zero-based selection becomes a one-based round number, e.g. selection 1 gives round 2,
      // "lvl2" and "round2_bg_music".
      _currRound = localSelection + 1;

      if (m_configFile != null)
      {
        roundTemplate = m_configFile.Root.Element("round");
      }

      var currentRound = m_currentRound;
      // On restore the allowed fail count comes from bonusRound; otherwise it is the icon value at
      // the server's userSelection, truncated to int.
      var maxFail = (int) (m_isMinigameRestored ? response.bonusRound : response.icons[response.userSelection]);

      var newRound = new ConcreteRoundWithFail(_game, "bonus/round/scene.object", roundTemplate)
      {
        MaxFailCount = maxFail
      };
      // The round stays untouchable until its scene is attached and the old round is removed.
      newRound.SetRoundTouchable(false);
      m_currentRound = newRound;

      if (m_currentRound != null)
      {
        m_currentRound.Create(_roundContentManager, response, _soundManager, _startParams);
        newRound.Scene.FindById<SceneObject>("lovec").StateMachine.SendEvent(new ParamEvent<string>($"lvl{localSelection + 1}"));

        if (!m_isMinigameRestored)
        {
          // The icon value fills the first placeholder and a literal "{0}" fills the second,
          // leaving a pattern that is formatted again with the fail count, here 0.
          newRound.FailStatePattern = string.Format(newRound.FailStatePattern, response.icons[localSelection], "{0}");
          newRound.Scene.FindById<SceneObject>(newRound.FailPattern).StateMachine.SendEvent(new ParamEvent<string>(string.Format(newRound.FailStatePattern, 0)));
        }

        m_currentRound.RoundItemSelected += RoundItemSelected;

        // The old round is detached and disposed only after the new one is created, and its
        // handler is removed first.
        if (currentRound != null)
        {
          RemoveFromMainScene(currentRound.Scene, true);

          currentRound.RoundItemSelected -= RoundItemSelected;
          currentRound.Dispose();
        }

        EnableControls(false);

        if (_selectionControls != null)
        {
          _selectionControls.Clear();
        }

        _rootScene.AddChild(m_currentRound.Scene);

        _soundManager.Stop("intro_bg_music");
        _soundManager.Play($"round{_currRound}_bg_music");

        newRound.SetRoundTouchable(true);

        if (_startParams.IsRestored)
        {
          m_currentRound.Restore(response);
        }
      }
    }

    protected override void OnItemSelected(int selection)
    {
      base.OnItemSelected(selection);

      _soundManager.Play("item_selected");
    }

    protected override string GetFinishPath(int forRound, bool isWinning)
    {
      return "bonus/win/";
    }
  }
}
