/*
 * Drives a sequence of rounds built from the minigame configuration, one RoundOld per configured
 * round, with CurrentRound as the only round that receives messages. A caller loads a round and
 * then calls Start, which plays its start animation and hooks its finished and selection events.
 * GoToRound later swaps rounds on the game thread, playing the old round's finish animation before
 * starting the new one. Batches of restore messages are queued and fed to the current round one at
 * a time, each finished event pulling the next, until the queue is empty and OnRoundReady is
 * raised. Rounds that share a scene file reuse the current scene, and popups dim the root scene.
 * Rounds replaced in those ways wait in a delayed-removal list and are cleared together when a
 * round outside that list ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Scene.V3;
using MinigameEngine.Core;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Messaging;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Interface;

namespace ZALVETIA.Machines.Minigame.MiniGame25
{
    [Obsolete("Old Engine Do not use. Only for BunnyBarn support.")]
    public class MiniGameOld : EventBaseEntity, IMiniGame
    {
        /// <summary>
        /// Draw order given to popup scenes; the dim overlay sits one below it, so it covers
        /// selection scenes (whose orders are small) but not the popup.
        /// </summary>
        private const int PopupDrawOrder = 9999;
        private readonly ContainerNode _rootScene;

        /// <summary>
        /// Overlay added to the root scene while a popup is loaded; Dispose sets it to null, after
        /// which undimming is skipped.
        /// </summary>
        private IFadeElement _dimmedScene;
        /// <summary>
        /// Rounds whose scene was handed on to a following round with the same scene file, or that
        /// sit under a popup; OnRoundEnded holds off clearing them and later clears them all
        /// together.
        /// </summary>
        private readonly List<IRound> _delayRemoveRounds;
        private readonly List<IRound> _roundCollection;
        /// <summary>
        /// Restore messages waiting for the current round; one is fed in per finished event.
        /// </summary>
        private readonly Queue<IRoundMessage> _restoreMessages;
        private readonly IResourceManager _resourceManager;
        /// <summary>
        /// True from the first restore message dispatched until a finished event finds the queue
        /// empty.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// Cancelled by Dispose, so round switches already posted to the game thread do nothing.
        /// </summary>
        private readonly CancellationTokenSource _token;

        public MiniGameOld(ContainerNode rootScene, MiniGameConfiguration configuration, IFadeElement fadeElement, ICommonService service, IResourceManager resourceManager)
        {
            _dimmedScene = fadeElement;
            _resourceManager = resourceManager;
            _token = new CancellationTokenSource();
            _restoreMessages = new Queue<IRoundMessage>();
            _rootScene = rootScene;
            _roundCollection = new List<IRound>();
            _delayRemoveRounds = new List<IRound>();
            // Rounds are only constructed here; none gets a scene until LoadRound or GoToRound
            // loads it.
            foreach (var roundConfiguration in configuration.Rounds)
            {
                _roundCollection.Add(new RoundOld(roundConfiguration, service, resourceManager));
            }
        }

        public IRound CurrentRound { get; private set; }

        public int CurrentRoundIndex { get; private set; }

        /// <summary>
        /// Evaluates to -1 when the configuration has no rounds.
        /// </summary>
        public int LastRoundIndex { get { return _roundCollection.Count - 1; } }

        /// <summary>
        /// Does nothing until a round has been loaded. The start animation plays and the events are
        /// hooked on every call, but input is enabled only when the message is absent or not a
        /// restore; a restored round is started later by OnRoundFihished if picks remain.
        /// </summary>
        public void Start(IRoundMessage initMessage)
        {
            if (CurrentRound == null)
            {
                return;
            }

            CurrentRound.PlayStartAnimation(initMessage);
            SubscribeRound(CurrentRound);
            if (initMessage == null || !initMessage.IsRestore)
            {
                CurrentRound.Start();
            }
        }

        public event EventHandler<IGameMessage> OnGameEnded;
        public event EventHandler<RoundReadyEventArgs> OnRoundReady;
        public event EventHandler<SelectionEventArgs> OnUserSelection;
        public event EventHandler OnRoundLoaded;

        public void Start(INextRoundMessage initMessage, IEnumerable<IMessageCore> messages = null)
        {
            throw new NotSupportedException();
        }

        public void Stop()
        {
        }

        public void Pause(bool pause)
        {
        }

        /// <summary>
        /// A message that is not a round message becomes null through the cast, which
        /// RoundOld.ProceedMessage ignores.
        /// </summary>
        public void ProceedMessage(IMessageCore message, bool forse = false)
        {
            ProceedMessage(message as IRoundMessage);
        }

        /// <summary>
        /// Messages that are not round messages are filtered out before queueing.
        /// </summary>
        public void ProceedMessage(IEnumerable<IMessageCore> messages)
        {
            ProceedMessage(messages.OfType<IRoundMessage>());
        }

        public Task LoadRound(INextRoundMessage initMessage, bool isDisplayNextRound)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A single message goes straight to the current round, bypassing the restore queue and the
        /// processing flag.
        /// </summary>
        public void ProceedMessage(IRoundMessage message)
        {
            if (CurrentRound != null)
            {
                CurrentRound.ProceedMessage(message);
            }
        }

        /// <summary>
        /// Everything is queued first, but only one message is dispatched, and only when nothing is
        /// in progress; the rest are sent by OnRoundFihished as each earlier message finishes. With
        /// no current round the messages are dropped, not kept.
        /// </summary>
        public void ProceedMessage(IEnumerable<IRoundMessage> messages)
        {
            if (CurrentRound != null)
            {
                foreach (var message in messages)
                {
                    _restoreMessages.Enqueue(message);
                }
                if (!_isProcessing && _restoreMessages.Count > 0)
                {
                    _isProcessing = true;
                    CurrentRound.ProceedMessage(_restoreMessages.Dequeue());
                }

            }
        }

        /// <summary>
        /// Only the upper bound is checked. The switch is posted to the game thread, so this returns
        /// before the new round is current.
        /// </summary>
        public void GoToRound(int i, IRoundMessage initMessage = null)
        {
            // An index equal to the count, for example 3 with three rounds, is rejected here on
            // the calling thread instead of failing later on the game thread.
            if (_roundCollection.Count <= i)
            {
                throw new ArgumentException("There are not avaiable round.");
            }

            GoToRoundAsync(i, initMessage);
        }

        /// <summary>
        /// Runs on the calling thread and, unlike GoToRound, neither unhooks nor finishes the
        /// previous round and does not start this one; Start must follow.
        /// </summary>
        public void LoadRound(int roundIndex, IRoundMessage initMesssage = null)
        {
            CurrentRound = LoadRoundCore(roundIndex, initMesssage);
        }

        /// <summary>
        /// Reads the selection from the round's buttons component, so a round that has not been
        /// loaded yet gives null.
        /// </summary>
        public SelectionInfo GetSelectionInfo(int i)
        {
            if (i >= _roundCollection.Count)
            {
                throw new ArgumentException("There are not avaiable round.");
            }

            return _roundCollection[i].GetSelectionInfo();
        }

        /// <summary>
        /// Selection rounds report touches here; only the selection arguments are forwarded to
        /// listeners.
        /// </summary>
        private void OnRoundSendMessage(object sender, IGameMessage e)
        {
            RaiseEvent(OnUserSelection, e.SelectionArgs);
        }

        private void OnRoundFihished(object sender, IGameMessage gameMessage)
        {
            // This is the index after the current round: with three rounds and the current at
            // position 1 it is 2, which is below 3, so the game continues; at position 2 it is 3
            // and the game ends.
            int currentRoundIndex = _roundCollection.IndexOf(CurrentRound) + 1;
            if (currentRoundIndex < _roundCollection.Count)
            {
                // While restore messages remain, the next one is fed in and no ready event is
                // raised, so listeners see only the state after the whole batch.
                if (_restoreMessages.Count > 0)
                {
                    CurrentRound.ProceedMessage(_restoreMessages.Dequeue());
                    return;
                }
                else
                    _isProcessing = false;
                // The ready event reports the current round's own index, one less than the
                // computed value.
                RaiseEvent(OnRoundReady, new RoundReadyEventArgs(currentRoundIndex - 1, gameMessage.RoundMessage));
                // A round that is not yet started, such as one that was restored, gets input here
                // only if the message still has picks left; a Picks value of 0 leaves it idle.
                if (!CurrentRound.IsStarted && gameMessage.RoundMessage.Picks > 0)
                {
                    CurrentRound.Start();
                }
            }
            else
            {
                // The game-ended event is raised before the last round's finish animation is
                // requested.
                RaiseEvent(OnGameEnded, new GameMessage());
                CurrentRound.PlayFinishAnimation(gameMessage.RoundMessage);
            }
        }

        /// <summary>
        /// Rounds raise OnEnded after their finish animation, or at once when there is none. The
        /// handler is detached first, so a round is cleaned up only once per load.
        /// </summary>
        private void OnRoundEnded(object sender, EventArgs e)
        {
            var round = sender as IRound;
            if (round != null)
            {
                round.OnEnded -= OnRoundEnded;
                round.Stop(true);

                // Nothing is removed if the ended round is itself delayed or draws on a delayed
                // round's scene; the delayed list is left for a later ending.
                if (_delayRemoveRounds.Contains(round) || _delayRemoveRounds.Select(x => x.Scene).Contains(round.Scene))
                {
                    return;
                }
                else
                {
                    ClearRoundResources(round);
                }

                // Any other ending flushes all delayed rounds, which also removes the dimming for
                // delayed popups.
                foreach (var innerRound in _delayRemoveRounds)
                {
                    ClearRoundResources(innerRound);
                }

                _delayRemoveRounds.Clear();
            }
        }

        private void GoToRoundAsync(int i, IRoundMessage initMessage = null)
        {
            // (on the game thread, whose frames play the rounds' scenes; a pool thread raced them, and a round that asked saw the next
            // one current and not started)
            _rootScene.Game.Platform.GameThreadEnvironment.SynchronizationContext.Post(_ =>
            {
                // Posts queued before Dispose see the cancelled token and skip the switch.
                if (_token.IsCancellationRequested) return;
                // The outgoing round is unhooked before loading, so the finished event from its
                // finish animation does not reach OnRoundFihished; its OnEnded handler stays
                // attached, so its cleanup still runs.
                UnSubscribeRound(CurrentRound);
                // Loading happens while CurrentRound is still the old round, which LoadRoundCore
                // needs in order to detect a shared scene and to defer the old round's removal.
                var nextRound = LoadRoundCore(i, initMessage);
                if (CurrentRound != null)
                {
                    CurrentRound.PlayFinishAnimation(initMessage);
                }

                CurrentRound = nextRound;
                // Start gets the same message, so a restore message leaves the new round not
                // started.
                Start(initMessage);
            }, null);
        }

        private IRound LoadRoundCore(int index, IRoundMessage initMessage)
        {
            var round = _roundCollection[index];
            // A round whose scene is already attached is not reloaded. It only gets its end
            // handler back; its input is enabled as it is started, once its picks are heard.
            if (round.Scene != null && _rootScene.Children.Contains(round.Scene))
            {
                round.OnEnded += OnRoundEnded;
                return round;
            }

            // If the current round and this one name the same scene file, even differing only in
            // letter case, the current scene object is reused instead of loading a new one. The
            // current round is then deferred so that its ending does not dispose the shared scene.
            var isShareRound = IsShareRound(CurrentRound, round);
            var scene = isShareRound ? CurrentRound.Scene : _resourceManager.LoadScene(round.SceneFile, "root");
            if (isShareRound)
            {
                _delayRemoveRounds.Add(CurrentRound);
            }
            // Later selection scenes get lower draw orders: with three rounds, index 0 draws at 3
            // and index 2 at 1. Popups always draw at PopupDrawOrder.
            scene.DrawOrder = round.Type == RoundType.Selection ? _roundCollection.Count - index : PopupDrawOrder;
            round.Load(scene, initMessage);
            round.OnEnded += OnRoundEnded;

            if (round.Type == RoundType.Popup)
            {
                // A popup loaded as the first round has nothing beneath it, so the following round
                // is loaded recursively and made current, while this call still returns the popup.
                if (CurrentRound == null)
                {
                    CurrentRound = LoadRoundCore(++index, initMessage);
                }
                else
                {
                    // Otherwise the round under the popup is deferred, so it stays visible until a
                    // round outside the delayed list ends.
                    _delayRemoveRounds.Add(CurrentRound);
                }
                DimScene(_rootScene, true);
            }

            // A shared scene is already a child, so it is not added twice.
            if (!_rootScene.Children.Contains(scene))
                _rootScene.AddChild(scene);

            return round;
        }

        private bool IsShareRound(IRound currentRound, IRound round)
        {
            if (currentRound == null)
            {
                return false;
            }
            else
            {
                return string.Compare(currentRound.SceneFile, round.SceneFile, StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        /// <summary>
        /// Removes the dimming for popups, then disposes the scene through the root and lets the
        /// round release the rest.
        /// </summary>
        private void ClearRoundResources(IRound round)
        {
            if (round != null)
            {
                if (round.Type == RoundType.Popup)
                {
                    DimScene(_rootScene, false);
                }
                if (round.Scene != null)
                {
                    _rootScene.RemoveChild(round.Scene, ComponentRemoveMode.Dispose);
                }
                round.Unload();
            }
        }

        private void SubscribeRound(IRound round)
        {
            if (round != null)
            {
                round.OnFihished += OnRoundFihished;
                round.OnSendMessage += OnRoundSendMessage;
            }
        }

        private void UnSubscribeRound(IRound round)
        {
            if (round != null)
            {
                round.OnFihished -= OnRoundFihished;
                round.OnSendMessage -= OnRoundSendMessage;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            // Pending switches are cancelled first; each round then has its handlers detached and
            // is stopped before its scene is removed from the root and disposed.
            _token.Cancel();
            _restoreMessages.Clear();
            SharedExecutes.Instance.Dispose();
            
            foreach (var round in _roundCollection)
            {
                UnSubscribeRound(round);
                round.OnEnded -= OnRoundEnded;
                round.Stop(true);
                if (_rootScene.Children.Contains(round.Scene))
                {
                    _rootScene.RemoveChild(round.Scene, ComponentRemoveMode.Dispose);
                }
                round.Dispose();
            }
            _roundCollection.Clear();
            _delayRemoveRounds.Clear();
            if (_dimmedScene != null)
            {
                _dimmedScene.Dispose();
                _dimmedScene = null;
            }
        }

        #endregion

        /// <summary>
        /// The overlay is drawn just under popups. Undimming only detaches it from its parent, so
        /// later popups can add it again; it is disposed only in Dispose.
        /// </summary>
        private void DimScene(ContainerNode scene, bool isDim)
        {
            if (isDim)
            {
                _dimmedScene.DrawOrder = PopupDrawOrder - 1;
                scene.AddChild(_dimmedScene.SceneElement as AbstractNode);
            }
            else
            {
                if (_dimmedScene != null)
                {
                    if (scene.Children.Contains(_dimmedScene.SceneElement))
                    {
                        scene.RemoveChild(_dimmedScene.SceneElement as AbstractNode, ComponentRemoveMode.RemoveFromParent);
                    }
                }
            }
        }

        public bool IsBusy
        {
            get { throw new NotSupportedException(); }
        }
    }
}
