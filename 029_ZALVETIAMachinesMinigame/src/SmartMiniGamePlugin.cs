/*
 * Sends bonus selections to the server one at a time. A click goes out at once only when nothing
 * is pending or queued; otherwise it waits in requests until the previous response arrives. Each
 * response updates the recorded win, the finished flag and the restore parameter, then passes to
 * the subclass through ProcessResponse. After that, the next queued selection is sent or, once
 * finished, the queue is dropped. Create also loads bonus/config.xml from the game's common
 * package, and the Disposing handler releases it.
 */
using Evtero;
using Evtero.Content;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using System.Collections.Generic;
using System;
using Slots.Common.Utils;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGame;

namespace ZALVETIA.Machines.Minigame
{
    public abstract class SmartMiniGamePlugin : MiniGamePlugin
    {
        /// <summary>
        /// Count of requests sent and not yet answered. The two send paths only increment it when
        /// it is zero, so it stays at 0 or 1.
        /// </summary>
        private int pendingResponse = 0;

        protected Xml m_configFile;

        protected bool m_isMinigameFinished;
        protected bool m_isMinigameRestored;

        protected Round m_currentRound;
        protected BonusLevelResponse m_response;

        protected abstract void ProcessResponse(BonusLevelResponse response, int localSelection);

        #region properties

        /// <summary>
        /// Holds selections clicked while a request is pending. It is set to null when the bonus
        /// ends, so later clicks are ignored.
        /// </summary>
        protected Queue<int> requests = new Queue<int>();

        #endregion

        protected SmartMiniGamePlugin(int gameId, int subGameId, IGameService gameService,
            MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
            : base(gameId, subGameId, gameService, startParams, dispatcher, game, commonContentManager)
        {
            Disposing += SmartMiniGamePlugin_Disposing;
        }

        private void SmartMiniGamePlugin_Disposing()
        {
            // Unsubscribes first, so the handler runs at most once per subscription.
            Disposing -= SmartMiniGamePlugin_Disposing;

            if (m_configFile != null)
            {
                m_configFile.Dispose();
                m_configFile = null;
            }
        }

        public override void Create()
        {
            base.Create();
            InitializeConfig(_game);
        }

        protected void InitializeConfig(SlotsGame game)
        {
            string configName = $"{GetGameCommonPacakgeName()}.zip";
            using (var source = Utils.GetPackageStorageStream(game.Platform, configName, "bonus/config.xml"))
            {
                // If the package has no config entry, m_configFile stays null.
                if (source.Value != null)
                    m_configFile = Xml.Load(source.Value);
            }
        }

        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
			base.HandleRestore(bonusStartGameMessage);
			if (bonusStartGameMessage.additionalValues != null)
			{
				// The restored flag defaults to false when the key is absent.
				m_isMinigameRestored = bonusStartGameMessage.GetAdditionalValue("IS_BONUS_GAME_RESTORED", false);
			}
        }
        
        protected override void OnItemSelected(int selection)
        {
            if (m_isMinigameFinished || IsDisposed || requests == null)
            {
                return;
            }

            // Example: clicking 2 sends it at once, and clicking 3 and 7 before the reply queues
            // them. The reply for 2 sends 3, and the reply for 3 sends 7.
            if (requests.Count <= 0 && pendingResponse <= 0)
            {
                pendingResponse++;
                SendSelectionRequest(selection);
            }
            else
            {
                requests.Enqueue(selection);
            }
        }

        protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
        {
            if (pendingResponse > 0)
            {
                pendingResponse--;
            }

            // The server may answer with a different selection, in which case subclasses undo
            // their local state in RollbackSelectionChanges. The base version does nothing.
            if (response.userSelection != localSelection)
            {
                RollbackSelectionChanges(response.userSelection, localSelection);
            }

			int totalAmount = (int)response.amount;
			// Only positive totals overwrite _totalWin2, so a zero amount keeps the last win.
			if (totalAmount > 0)
			{
				_totalWin2 = totalAmount;
			}
			// Because of the OR, the finished flag stays true once set.
			m_isMinigameFinished = m_isMinigameFinished || response.bonusState != null && response.bonusState.ToUpperInvariant().Equals("CLOSED"); //bonus is finished if bonusState is close on that request

            SetRestoreParam(false);

            m_response = response;
            ProcessResponse(response, localSelection);

            if (m_isMinigameFinished)
            {
                // Dropping the queue discards any clicks made after the closing pick.
                requests = null;
            }
            else if (requests != null && requests.Any() && pendingResponse <= 0 && !IsDisposed)
            {
                var selection = requests.Dequeue();
                while (selection == -1 && requests.Count > 0)
                {
                    selection = requests.Dequeue();
                }

                // A queued -1 is consumed without sending anything. The next queued selection, if
                // any, is sent instead.
                if (selection != -1)
                {
                    pendingResponse++;
                    SendSelectionRequest(selection);
                }
            }
        }

        protected virtual void SetRestoreParam(bool restore)
        {
            _startParams.IsRestored = restore;
        }

        protected virtual void RollbackSelectionChanges(int userSelection, int localSelection)
        {

        }
    }
}
