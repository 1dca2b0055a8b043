/*
 * Runs the scripted FluentMiniGame33 inside the smart minigame plugin by linking the plugin's
 * request and response cycle to the engine. Create builds the engine, hooks its requests and its
 * finish, and must run before Start. Start either plays from the hero choice or replays a restored
 * history. Each engine request queues its callback before the selection is sent, and
 * ProcessResponse gives each server response to the oldest queued callback, so responses are
 * matched in send order.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.Fluent;
using ZALVETIA.Machines.Minigame.Fluent.Core.Data;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.MiniGame33
{
    public class MiniGame33 : SmartMiniGamePluginV2
    {
        /// <summary>
        /// FIFO of engine callbacks waiting for server responses; ConcurrentQueue allows enqueue
        /// and dequeue from different threads.
        /// </summary>
        private readonly ConcurrentQueue<System.Action<ServerResponse>> callbacks;

        /// <summary>
        /// Latest bonus message: the start message after Create, then each response. Start reads it
        /// to rebuild a restored game.
        /// </summary>
        private BonusLevelResponse storedResponse;

        private EvteroEngine engine;

        public MiniGame33(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, Evtero.Content.IContentManager commonContentManager)
            : base(1, 33, gameService, startParams, dispatcher, game, commonContentManager)
        {
            callbacks = new ConcurrentQueue<System.Action<ServerResponse>>();
        }

        public override void Start()
        {
            if (m_isMinigameRestored)
            {
                // Replays the rebuilt messages through the engine instead of starting at the hero
                // choice.
                IEnumerable<ServerResponse> messages = BuildRestoreMessages(storedResponse);
                engine.Restore(messages);
            }
            else
            {
                engine.Start();
            }
        }

        /// <summary>
        /// Rebuilds the engine's response history from the stored message's additional values. The
        /// first message is the hero choice from ITEM_COLOR. Each RESTORE_ICONS entry then pairs by
        /// index with a RESTORE_CHOISES entry, whose first number is the picked button.
        /// </summary>
        private static IEnumerable<ServerResponse> BuildRestoreMessages(BonusLevelResponse response)
        {
            int itemColor = response.GetAdditionalValue("ITEM_COLOR", 0);
            List<System.Collections.IEnumerable> restoreIcons = response.GetAdditionalValueList<System.Collections.IEnumerable>("RESTORE_ICONS");
            List<System.Collections.IEnumerable> restoreChoices = response.GetAdditionalValueList<System.Collections.IEnumerable>("RESTORE_CHOISES");
            List<ServerResponse> messages = new List<ServerResponse>
            {
                new ServerResponse
                {
                    LocalSelection = itemColor - 1,
                    ServerMessage = new BonusLevelResponse
                    {
                        userSelection = itemColor
                    }
                }
            };
            // If either list is absent, only the hero choice is replayed.
            if (restoreIcons == null || restoreChoices == null)
            {
                return messages;
            }
            int index = 0;
            foreach (System.Collections.IEnumerable item in restoreIcons)
            {
                List<int> values = item.Cast<int>().ToList();
                // Both lists are read in step, one choice per icon list.
                int selectedButton = restoreChoices[index++].Cast<int>().First();
                // jackpot is taken as the largest value, and amount adds the picked value to the
                // previous message's amount. Example: icons [[0,10,40],[5,0,20]] with choices
                // [[1],[2]] give picks of 10 and then 20, jackpots 40 and 20, and amounts of the
                // hero message's amount plus 10, then plus 30.
                messages.Add(new ServerResponse
                {
                    LocalSelection = selectedButton,
                    ServerMessage = new BonusLevelResponse
                    {
                        values = values,
                        jackpot = values.Max(),
                        userSelection = selectedButton,
                        amount = (messages.Last().ServerMessage.amount + values[selectedButton])
                    }
                });
            }
            return messages;
        }

        public override void Create()
        {
            base.Create();
            // Captures the start message, which is kept as storedResponse at the end of Create for
            // Start to read.
            BonusLevelResponse response = _bonusStartGameMessage;
            _roundContentManager = CreateManagedContentManager(_game.Platform, _globalContentManager, this.GetPackageName());
            engine = new EvteroEngine(new FluentMiniGame33(), _game, _rootScene, _roundContentManager, _soundManager);
            // On finish, a ChooseThePlayerRound bound to the engine's current scene becomes the
            // current round before the base Finish runs.
            engine.OnFinish += delegate (FinishResult finishResult)
            {
                _currRound = 1;
                m_currentRound = new ChooseThePlayerRound(_game, m_configFile.Root.Element("round1"), engine.CurrentScene as Evtero.Scene.V2.SceneObject, _roundContentManager);
                // The 2000.0 delay passed here is replaced by 1.0 in the Finish override below.
                Finish(finishResult, 2000.0);
            };
            engine.SendRequest = delegate (int selection, System.Action<ServerResponse> callback)
            {
                // The callback is queued before the request is sent, so it is already waiting when
                // the matching response is processed.
                callbacks.Enqueue(callback);
                SendSelectionRequest(selection);
            };
            storedResponse = response;
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            storedResponse = response;
            System.Action<ServerResponse> result;
            // A response that arrives with no queued callback only updates storedResponse.
            if (callbacks.TryDequeue(out result))
            {
                result(new ServerResponse
                {
                    LocalSelection = localSelection,
                    ServerMessage = response
                });
            }
        }

        public override void CreateLoadingScreen()
        {
            ContentSystem.IContentProvider contentProvider = Utils.GetContentProvider(_game, "game33");
            _loadingScreen = new LoadingScreenV2(_game, contentProvider);
        }

        protected override void Finish(FinishResult result, int? finishStateIndex, double delay = 2000.0)
        {
            // Every finish uses a delay of 1.0, whatever delay the caller passes.
            base.Finish(result, finishStateIndex, 1.0);
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            // Returns the same finish path for every round and outcome.
            return ("bonus/win/");
        }

        protected override string PathForFinishSoundManager(bool isWin)
        {
            return string.Format("bonus/{0}", isWin ? "win" : "lose");
        }

        public override void Unload()
        {
            // Disposes the engine before the sound and content managers that Create gave it, then
            // lets the base class unload.
            engine.Dispose();
            _soundManager.Dispose();
            _roundContentManager.Dispose();
            base.Unload();
        }

        private class ChooseThePlayerRound : DynamicRound
        {
            /// <summary>
            /// Round object built when the engine finishes: it wraps the given scene and content
            /// manager and creates its popups round from the round1 config.
            /// </summary>
            public ChooseThePlayerRound(SlotsGame game, Evtero.Xml.XmlNode config, Evtero.Scene.V2.SceneObject scene, Evtero.Content.IContentManager contentManager)
                : base(game, "bonus/round1/", config)
            {
                m_scene = scene;
                m_contentManager = contentManager;
                base.PopupRound = new PopupsRound();
                base.PopupRound.Create(this, base.Game, m_contentManager, m_configReader);
            }
        }
    }
}
