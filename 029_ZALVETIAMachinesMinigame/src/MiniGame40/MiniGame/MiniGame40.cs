/*
 * Runs a two-stage minigame: a LobbyRound is shown first, and a pick in it queues a "CreateRound"
 * action in the lobby's executer. When that action begins, GoToRound removes the lobby's
 * "level1_part", disposes the lobby and builds a RoundMG40 on the lobby's remaining scene. Create
 * picks the entry point: a fresh start builds the lobby, a restore with zero amount rebuilds the
 * lobby and queues the saved choice again, and any other restore builds the round on its own
 * scene. m_response holds the latest server response read by these steps, and m_currentRound holds
 * the active stage.
 */
using ZALVETIA.Machines.Minigame.MiniGame40.Plugin.MiniGame;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Evtero.Components;
using Evtero.Xml;
using System;

namespace ZALVETIA.Machines.Minigame.MiniGame40.MiniGame
{
	public class MiniGame40 : SmartMiniGamePluginV2
	{
		public MiniGame40(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager) : base(1, 40, gameService, startParams,
			dispatcher, game, commonContentManager)
		{
		}

		/// <summary>
		/// Found by id "gifts_text" when the lobby is built; it shows the icon count for the lobby
		/// pick.
		/// </summary>
		private BitmapTextSceneObject m_textGiftsCount;

		protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
		{
			m_response = response;

			// Only the lobby stage queues the switch and updates the gift count; both stages then
			// play the selection animation.
			if (m_currentRound is LobbyRound)
			{
				SubscribeIntoExecuter(localSelection);

				// The handler reads m_currentRound when it fires, so it has an effect only once
				// the switch to RoundMG40 has happened.
				m_currentRound.FinishAnimationCompleted += (sender, args) =>
				{
					AllowPresentFallDown();
				};
				
				// For example, icons [5, 3, 7] and selection 2 show "7".
				m_textGiftsCount.TextRenderer.Text = response.icons[localSelection].ToString();
			}
			m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
		}

		public override void Create()
		{
			base.Create();

			if (m_isMinigameRestored)
			{
				// A restore with zero amount is rebuilt as the lobby, and the saved choice
				// (default 0) is queued again as if it had just been made.
				if (m_response.amount == 0)
				{
					CreateLobbyRound();
					int lastUserSelection = m_response.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", 0);
					SubscribeIntoExecuter(lastUserSelection);

					m_currentRound.FinishAnimationCompleted += (sender, args) =>
					{
						AllowPresentFallDown();
					};
					
					// Without icons, the count text stays unset and the lobby is not restored.
					if (m_response.icons != null)
					{
					   m_textGiftsCount.TextRenderer.Text = m_response.icons[lastUserSelection].ToString();
					   m_currentRound.Restore(m_response);
					}
				}
				else
				{
					// A nonzero amount builds the round with no lobby scene, so RoundMG40.Create
					// builds and attaches its own scene.
					m_currentRound = CreateRound();
				}

			}
			else
			{
				// Clearing the flag makes RoundMG40.Create later take the pick count from
				// response.icons and not from RESTORE_ICONS.
				_startParams.IsRestored = false;
				CreateLobbyRound();
			}
		}
		
		private void AllowPresentFallDown()
		{
			// While the lobby is still current, the cast gives null and nothing changes.
			var round = m_currentRound as RoundMG40;
			if (round != null)
				round.AllowShowPresents = true;
		}
		
		/// <summary>
		/// Called only while m_currentRound is a LobbyRound.
		/// </summary>
		private void SubscribeIntoExecuter(int selection)
		{
			var lobby = m_currentRound as LobbyRound;

			// A zero-length action whose Beginning event does the switch; it keeps the selection
			// but reads m_response only when it runs.
			var selectionAction = new EmptyIntervalAction(0);
			selectionAction.Beginning += () => { GoToRound(m_response, selection); };

			lobby.AddActionIntoExecuter("CreateRound", selectionAction);
		}

		private void CreateLobbyRound()
		{
			XmlNode node = null;

			if (m_configFile != null)
				node = m_configFile.Root.Element("intro");

			// The lobby path is fixed and does not come from GetRoundPath.
			var lobbyRound = new LobbyRound(_game, "bonus/round/scene.object", node);

			lobbyRound.CreateLobby(_roundContentManager, m_response, _soundManager, _startParams, true, true);

			lobbyRound.RoundItemSelected += RoundItemSelected;

			_rootScene.AddChild(lobbyRound.Scene);

			m_textGiftsCount = Scene.FindById<BitmapTextSceneObject>("gifts_text");

			m_currentRound = lobbyRound;
		}

		protected override void GoToRound(BonusLevelResponse response, int localSelection)
		{
			// Only "level1_part" is removed; the rest of the lobby scene is kept and handed to the
			// new round.
			RemoveFromMainScene(m_currentRound.Scene.FindById<SceneObject>("level1_part"), true);

			var mainMenu = m_currentRound.Scene as SceneObject;

			// The scene reference is taken before Dispose so that the new round can reuse it.
			m_currentRound.Dispose();

			m_currentRound = CreateRound(mainMenu);
		}

		private Round CreateRound(SceneObject scene = null)
		{
			XmlNode node = null;

			if (m_configFile != null)
				node = m_configFile.Root.Element("round");

			var round = new RoundMG40(_game, GetRoundPath() + "scene_recovery.object", node);

			round.SetSceneCentering(true);

			round.RoundItemSelected += RoundOnRoundItemSelected;
			round.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
			// SetScene must come before Create: a null scene makes Create build a fresh one, and a
			// scene handed over makes it add only popups to that scene.
			round.SetScene(scene, _roundContentManager, _soundManager);
			round.Create(_roundContentManager, m_response, _soundManager, _startParams);

			// Only a scene the round built itself needs attaching; the reused lobby scene is
			// already in place.
			if (round.IsNeedAddScene)
			{
				_rootScene.AddChild(round.Scene);
			}
			
			return round;
		}

		private void RoundOnRoundItemSelected(object sender, RoundItemSelectedEventArgs roundItemSelectedEventArgs)
		{
			var round = sender as RoundMG40;
			
			// The count is passed before it is incremented, so the first pick reports 0 and the
			// second reports 1.
			OnItemSelected(round.countSelections);
			round.countSelections++;
		}

		protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs e)
		{
			// _currRound is reset to 1 before the base finish handling runs.
			_currRound = 1;
			base.CurrentRoundOnFinishAnimationCompleted(sender, e);
		}

		protected override string GetRoundPath()
		{
			return _bonusPath + "/round/";
		}
	}
}
