/*
 * Runs a multi-round bonus minigame in which each round is a scene of pickable items, and play
 * moves to the next round only when a pick matches the key position in the server response. Create
 * builds the current round and restores it when the game is resumed. ProcessResponse locks the
 * picked item and records a match. The finish-animation handler then ends the game, advances the
 * round, or waits for another pick. Advancing builds the next round, carries over the total win,
 * and runs a transition that swaps the music and removes the old scene.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame
{
	using Evtero;
	using Evtero.Actions;
	using Evtero.Actions.Interval;
	using Evtero.Scene.V2;
	using Evtero.Utils;
	using ReelsEngine.V2ToV3Migration;
	using Slots.Common;
	using Slots.Common.Screen;
	using Slots.Common.Plugin;
	using Slots.Common.API.Model.Machine;
	using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
	using System;

	/// <summary>
	/// Miniga18 plugin.
	/// </summary>
	public class MiniGame18 : SmartMiniGamePluginV2
	{
		/// <summary>
		/// Decremented for each round created, so the scenes get draw orders 0, -1, -2 and so on.
		/// </summary>
		private int m_drawOrder;

		public MiniGame18(IGameService gameService, Slots.Common.Machines.MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, Evtero.Content.IContentManager commonContentManager) : base(1, 18, gameService, startParams, dispatcher, game, commonContentManager)
		{
			m_drawOrder = 0;
		}

		public override void Create()
		{
			base.Create();

			CreateRound();

			if (_startParams.IsRestored)
			{
				// Restore runs after CreateRound, so it applies to the freshly built scene.
				m_currentRound.Restore(_bonusStartGameMessage);
			}
		}

		protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
		{
			base.HandleRestore(bonusStartGameMessage);
			m_response = bonusStartGameMessage;

			// When the flag is absent or false and the round is past the first, the round number
			// steps back by one; for example, round 3 restores as round 2.
			if (!bonusStartGameMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false) && _currRound > 1)
			{
				_currRound--;
			}
		}

		private void CreateRound()
		{
			// With no config file, the round is built with a null node.
			Evtero.Xml.XmlNode node = null;
			if (m_configFile != null)
				node = m_configFile.Root.Element("round" + _currRound);

			m_currentRound = new RoundWithKey(_game, GetRoundPath() + "scene.object", node);
			m_currentRound.Create(_roundContentManager, m_response, _soundManager, _startParams);
			m_currentRound.RoundItemSelected += RoundItemSelected;
			m_currentRound.FinishAnimationCompleted += this.CurrentRoundOnFinishAnimationCompleted;
			m_currentRound.Scene.DrawOrder = m_drawOrder--;
			this._rootScene.AddChild(m_currentRound.Scene as SceneObject);
		}

		public override void Start()
		{
			// Only a fresh first round uses the shared bg_music track; restored or later rounds
			// play their own track.
			if (!_startParams.IsRestored && _currRound == 1)
			{
				_soundManager.Play("bg_music", true, false);
				return;
			}

			_soundManager.Play("round"+_currRound+"_bg_music", false, false);
		}

		protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
		{
			// Key position comes from the first zIcons entry, and is -1 when the list is null or
			// empty.
			int keyIndex = response.zIcons != null && response.zIcons.Count > 0 ? response.zIcons[0].position : -1;
			int userIndex = response.userSelection;
			m_currentRound.GetItemByIndex(userIndex).IsTouchable = false;

			// KeyIndex is set only on a match; the finish handler advances when KeyIndex >= 0.
			if (keyIndex == userIndex)
			{
				((RoundWithKey)m_currentRound).KeyIndex = keyIndex;
			}

			m_currentRound.StartSelectedAnimation(userIndex, response, false);
		}

		protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs eventArgs)
		{
			// Unsubscribed so the handler runs once per animation; it is re-subscribed below when
			// no key was found, so the next pick triggers it again.
			m_currentRound.FinishAnimationCompleted -= this.CurrentRoundOnFinishAnimationCompleted;

			if (m_isMinigameFinished)
			{
				const bool fade = true;
				// The final flag is true only in round 4, and finishing waits 2000.
				Finish(new FinishResult(m_response.totalWin, m_response.totalbet, _currRound == 4, fade), 2000);
			}
			else
			{
				if (((RoundWithKey)m_currentRound).KeyIndex >= 0)
				{
					GoToRound();
				}
				else
				{
					m_currentRound.FinishAnimationCompleted += this.CurrentRoundOnFinishAnimationCompleted;
				}
			}
		}

		private void GoToRound()
		{
			_currRound++;
			
			// The old round is kept so its end animation can play and its scene can be removed
			// afterwards.
			Round prevRound = m_currentRound;
			CreateRound();
			((RoundWithKey)m_currentRound).SetTotalWin(((RoundWithKey)prevRound).TotalWin);

			prevRound.RoundEndAnimationFinished += (sender, args) =>
			{
				// Half the scene diagonal; for example, an 800x600 scene gives sqrt(400²+300²) =
				// 500.
				float maxRadius = (float)Math.Sqrt(
					Math.Pow(m_currentRound.Scene.GetSize().Width / 2, 2) + Math.Pow(m_currentRound.Scene.GetSize().Height / 2, 2));

				const float duration = 600;
				const float hideTime = 4;

				// Interpolates from maxRadius down to 4 over 600 with square-root easing, then
				// part2 goes back up with squared easing.
				var part1 = new InterpolateIntervalAction<float>()
					.WithParameters(duration, maxRadius, hideTime, MathHelper.LinearInterpolation);
				part1.TimeFunction = t => (float)Math.Sqrt(t);
				part1.Beginning += () =>
					{
						// Previous round's number, used to stop that round's music track.
						int prevRoundKeyIndex = _currRound - 1;
						_soundManager.Stop("round"+prevRoundKeyIndex+"_bg_music");
						_soundManager.Play("round" + _currRound + "_bg_music", false, false);
					};
				part1.Done += () =>
					{
						this.RemoveFromMainScene(prevRound.Scene, true);
					};

				var part2 = new InterpolateIntervalAction<float>().WithParameters(duration, hideTime, maxRadius, MathHelper.LinearInterpolation);
				part2.TimeFunction = t => t*t;

				this.AddActivator(new ActionActivator(_game.FramePulse, new SequenceInterval(part1, part2)), true);
			};

			prevRound.StartRoundEndAnimation();
		}

		protected override string GetFinishPath(int forRound, bool isWinning)
		{
			// Same win path for every round, whatever isWinning is.
			return _bonusPath + "/win/";
		}

		protected override string GetRoundPath()
		{
			// For example, round 2 gives _bonusPath + "/round2/".
			return _bonusPath + string.Format("/round{0}/", _currRound);
		}
	}
}
