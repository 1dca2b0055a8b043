/*
 * Runs a configured sequence of rounds inside one root scene and routes game messages to whichever
 * round is current. The constructor builds every round up front from a shared template holder, and
 * LoadRound must set a current round before Start subscribes to it and begins pulling messages
 * from the queue. Messages that ask for another round trigger a background load, after which the
 * new round becomes current and is started. Rounds that share a scene file, or sit beneath a
 * popup, are held in a delayed-removal list so their scene is not torn down while still in use.
 * Dispose cancels the shared token so in-flight loads stop quietly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext.Scene;
using Evtero.Scene.V3;
using MinigameEngine.Core.Helpers;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core
{
	public class MiniGameEngine : EventBaseEntity, IMiniGame, IDisposable
	{
		#region Fields

		public event EventHandler<IGameMessage> OnGameEnded;
		public event EventHandler<RoundReadyEventArgs> OnRoundReady;
		public event EventHandler OnRoundLoaded;
		public event EventHandler<SelectionEventArgs> OnUserSelection;

		private readonly IResourceManager _resourceManager;
		private readonly ContainerNode _rootScene;
		/// <summary>
		/// Rounds whose scene must stay alive after they stop being current, because a popup covers
		/// them or the next round reuses their scene file; entries are unique by scene file.
		/// </summary>
		private readonly List<IRound> _delayRemoveRounds;
		private readonly List<IRound> _roundCollection;
		private readonly QueueManager<IMessageCore> _queue;
		private FadeWidgetNode _dimmedScene;
		private readonly ICommonService _service;

		/// <summary>
		/// Cancelled only by Dispose; load and navigation code checks it to end quietly instead of
		/// throwing.
		/// </summary>
		private CancellationTokenSource _tokenSource;
		private CancellationToken _token;

		#endregion


		public MiniGameEngine(ContainerNode rootScene, MiniGameConfiguration configuration, FadeWidgetNode fadeElement, ICommonService service, IResourceManager resourceManager)
		{
			_dimmedScene = fadeElement;
			_service = service;
			_resourceManager = resourceManager;
			_queue = new QueueManager<IMessageCore>();
			_rootScene = rootScene;
			_roundCollection = new List<IRound>();
			_delayRemoveRounds = new List<IRound>();

			var templateHolder = new TemplateHolder(configuration.TemplateConfiguration);

			foreach (RoundConfiguration o in configuration.Rounds)
			{
				_roundCollection.Add(new Round(o, templateHolder, service, resourceManager));
			}

			_tokenSource = new CancellationTokenSource();
			_token = _tokenSource.Token;
		}


		public IRound CurrentRound { get; private set; }
		/// <summary>
		/// Gives -1 while no round is current, since IndexOf finds no null entry.
		/// </summary>
		public int CurrentRoundIndex => _roundCollection.IndexOf(CurrentRound);
		public int LastRoundIndex => _roundCollection.Count - 1;

		/// <summary>
		/// Requires a prior LoadRound or round switch; an optional start animation message is
		/// queued ahead of the caller's messages, then one queued message is processed at once.
		/// </summary>
		public void Start(INextRoundMessage initMessage, IEnumerable<IMessageCore> messages = null)
		{
			if (CurrentRound == null)
				throw new ArgumentException("Round not loaded.");

			SubscribeRound(CurrentRound);

			if (initMessage.PlayStartAnimation)
			{
				var message = new RoundMessage(MessageResult.StartAnimation);
				message.InitFromRoundMessage(initMessage.RoundMessage as RoundMessage);
				_queue.Enqueue(message);
			}

			if (messages != null)
			{
				_queue.Enqueue(messages);
			}

			ProceedQuery();
		}

		public void Stop()
		{
			if (CurrentRound != null)
				CurrentRound.Stop(false);
		}

		public void Pause(bool pause)
		{

		}

		/// <summary>
		/// Forced messages, by argument or by their own flag, bypass the queue; otherwise the queue
		/// decides whether this or another message is processed now.
		/// </summary>
		public void ProceedMessage(IMessageCore message, bool forse = false)
		{
			if (forse || message.Force)
			{
				ProceedMessageCore(message);
				return;
			}

			var msg = _queue.Proceed(message);
			if (msg != null)
			{
				ProceedMessageCore(msg);
			}
		}

		/// <summary>
		/// Returns whether a queued message was processed, which the round-finished handler uses to
		/// decide whether the round is idle.
		/// </summary>
		private bool ProceedQuery()
		{
			var msg = _queue.Proceed();
			if (msg != null)
			{
				ProceedMessageCore(msg);
			}

			return msg != null;
		}

		/// <summary>
		/// Non-round messages reach the round as null through the as cast.
		/// </summary>
		private void ProceedMessageCore(IMessageCore message)
		{
			if (message is INextRoundMessage nextRoundMessage)
			{
				GoToRound(nextRoundMessage);
				return;
			}

			CurrentRound?.ProceedMessage(message as IRoundMessage);
		}

		private void GoToRound(INextRoundMessage initMessage)
		{
			// An out-of-range index is ignored after Dispose and an error otherwise, so a request
			// arriving during shutdown does not throw.
			if (_roundCollection.Count <= initMessage.Index)
			{
				if (_token.IsCancellationRequested)
				{
					return;
				}
				throw new ArgumentException("There are not avaiable round.");
			}

			// Silence execution
			GoToRoundAsync(initMessage);
		}

		public async Task LoadRound(INextRoundMessage message, bool isDisplayNextRound)
		{
			CurrentRound = await LoadRoundCore(message.Index, message.RoundMessage, isDisplayNextRound);
			RaiseEvent(OnRoundLoaded, EventArgs.Empty);
		}

		public SelectionInfo GetSelectionInfo(int i)
		{
			if (i >= _roundCollection.Count)
				throw new ArgumentException("There are not avaiable round.");

			return _roundCollection[i].GetSelectionInfo();
		}

		/// <summary>
		/// A round reports a user choice here: game end wins, an automatic jump to the next index
		/// comes next, and anything else is passed on as a selection.
		/// </summary>
		private void OnRoundSendMessage(object sender, IGameMessage e)
		{
			if (e.IsEnded || e.SelectionArgs.SendType == SendType.FinishGame)
			{
				RaiseEvent(OnGameEnded, e);
				return;
			}

			if (e.SelectionArgs.SendType == SendType.GoToNextRound && ((IRound) sender).Jump)
			{
				GoToRound(new NextRoundMessage(CurrentRoundIndex + 1, e.RoundMessage));
				return;
			}

			RaiseEvent(OnUserSelection, e.SelectionArgs);

		}

		/// <summary>
		/// Runs each time a round finishes executing a message. If nothing is queued the round is
		/// idle, so listeners are told it is ready, and a round not yet started is started when the
		/// message has at least one pick.
		/// </summary>
		private void OnRoundFihished(object sender, IGameMessage gameMessage)
		{
			var res = ProceedQuery();
			if (!res)
			{
				RaiseEvent(OnRoundReady, new RoundReadyEventArgs(CurrentRoundIndex, gameMessage.RoundMessage));
				if (!CurrentRound.IsStarted && gameMessage.RoundMessage.Picks > 0)
				{
					CurrentRound.Start();
				}
			}
		}

		/// <summary>
		/// Raised after a round's finish animation; this also lifts the input lock that
		/// GoToRoundAsync left on while the animation played.
		/// </summary>
		private void OnRoundEnded(object sender, EventArgs e)
		{
			LockGame(false);
			IRound round = sender as IRound;
			if (round != null)
			{
				round.OnEnded -= OnRoundEnded;
				round.Stop(true);

				// Its scene file is still needed by a delayed round, so the scene stays on screen.
				if (_delayRemoveRounds.Any(r => r.SceneFile == round.SceneFile)) return;

				ClearRoundResources(round);
				var removedRounds = new List<IRound>();

				// dymanic dialogs remove rule: remove during devours loop execution
				foreach (IRound delayRemoveRound in _delayRemoveRounds)
				{
					if (round.Type != RoundType.Popup || round.Jump ||
					    _delayRemoveRounds.IndexOf(delayRemoveRound) != _delayRemoveRounds.Count - 1)
					{
						ClearRoundResources(delayRemoveRound as Round);
						removedRounds.Add(delayRemoveRound);
					}
				}

				foreach (IRound delayRemoveRound in removedRounds)
				{
					_delayRemoveRounds.Remove(delayRemoveRound);
				}
			}
		}

		/// <summary>
		/// Blocks scene input, detaches from the old round and loads the target on the thread pool.
		/// With a finish animation the lock stays until OnRoundEnded; otherwise it is lifted here.
		/// The queue is cleared before Start so messages meant for the old round are not replayed.
		/// </summary>
		private async void GoToRoundAsync(INextRoundMessage initMessage)
		{
			try
			{
				LockGame(true);
				UnSubscribeRound(CurrentRound);
				var nextRound = await Task.Run(async () => await LoadRoundCore(initMessage.Index, initMessage.RoundMessage), _token);
				_token.ThrowIfCancellationRequested();
				if (CurrentRound != null && initMessage.PlayFinishAnimation)
				{
					CurrentRound.PlayFinishAnimation(initMessage.RoundMessage);
				}
				else
				{
					LockGame(false);
				}
				CurrentRound = nextRound;
				_queue.Clear();
				Start(initMessage);

				RaiseEvent(OnRoundLoaded, EventArgs.Empty);
			}
			catch (OperationCanceledException)
			{
				return;
			}
			catch
			{
				if (_token.IsCancellationRequested)
					return;
				throw;
			}
		}

		private void LockGame(bool needToLock)
		{
			_rootScene.BlockEvents = needToLock;
		}

		/// <summary>
		/// Loads the round at an index into the root scene and returns it without making it
		/// current. A round whose scene is already attached is returned as is. A round with the
		/// same scene file as the current one reuses that scene. After cancellation any failure
		/// surfaces as OperationCanceledException.
		/// </summary>
		private async Task<IRound> LoadRoundCore(int index, IRoundMessage initMessage, bool isDisplayNextRound = true)
		{
			try
			{
				IRound round = _roundCollection[index];
				if (round.Scene != null && _rootScene.Children.Contains(round.Scene))
				{
					// temp sollution for delayed popup round with one instance template (one templete has been used by any delayed and next popup/regular round)
					if (initMessage.IsRemoveFromDelayRounds)
						RemoveFromDelayRounds(round);

					round.OnEnded += OnRoundEnded;
					return round;
				}

				bool isShareRound = IsShareRound(CurrentRound, round);

				ContainerNode roundScene = isShareRound && CurrentRound.Scene != null ? CurrentRound.Scene : _resourceManager.LoadScene(round.SceneFile, "root");

				// temp sollution for delayed popup round with one instance template (one templete has been used by any delayed and next popup/regular round)
				if (isShareRound)
					AddToDelayRounds(CurrentRound);
				else if (round.Type != RoundType.Popup || round.Jump)
					RemoveFromDelayRounds(CurrentRound);

				// Normal rounds draw in reverse index order, for example with five rounds index 0
				// gets 5 and index 4 gets 1; popups sit one below the footer.
				roundScene.DrawOrder = round.Type == RoundType.Normal ? _roundCollection.Count - index : _service.FooterDrawOrder - 1;
				await round.Load(roundScene, initMessage);

				round.OnEnded += OnRoundEnded;
				if (round.Type == RoundType.Popup)
				{
					// A jumping popup shown first has no round beneath it, so the following round
					// is loaded under it.
					if (CurrentRound == null && round.Jump)
					{
						CurrentRound = await LoadRoundCore(index + 1, initMessage, isDisplayNextRound);
					}
					else
					{
						AddToDelayRounds(CurrentRound);
					}

					DimScene(round.Scene, true, (float)round.DimPercent);
				}

				if (!_rootScene.Children.Contains(round.Scene))
				{
					if (round.Type != RoundType.Popup && round.Scene.Visible != isDisplayNextRound)
					{
						round.Scene.Visible = isDisplayNextRound;
					}
					_rootScene.AddSceneAsChild(round.Scene);
				}

				return round;
			}
			catch (Exception)
			{
				_token.ThrowIfCancellationRequested();
				throw;
			}
		}

		/// <summary>
		/// Scene files are compared ignoring case here, while the delayed-round helpers compare
		/// them exactly.
		/// </summary>
		private bool IsShareRound(IRound currentRound, IRound round)
		{
			if (currentRound == null)
			{
				return false;
			}
			return String.Compare(currentRound.SceneFile, round.SceneFile, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Only jump rounds are unloaded; other rounds keep their subscriptions for later reuse.
		/// </summary>
		private void ClearRoundResources(IRound round)
		{
			if (round == null)
				return;

			if (round.Type == RoundType.Popup)
			{
				DimScene(round.Scene, false);
			}

			if (round.Scene != null)
			{
				_rootScene.RemoveSceneInUiThread(round.Scene);
			}

			if (!round.Jump)
				return;

			round.Unload();
		}


		private void SubscribeRound(IRound round)
		{
			if (round == null)
				return;

			UnSubscribeRound(round);
			round.OnFihished += OnRoundFihished;
			round.OnSendMessage += OnRoundSendMessage;
		}

		private void UnSubscribeRound(IRound round)
		{
			if (round == null)
				return;

			round.OnFihished -= OnRoundFihished;
			round.OnSendMessage -= OnRoundSendMessage;
		}

		public void Dispose()
		{
			if (_tokenSource == null)
				return;
			_tokenSource.Cancel();
			ClearGameResources();
		}

		private void ClearGameResources()
		{
			// The token source is disposed and set to null, so a later Dispose call does nothing.
			_tokenSource.Dispose();
			_tokenSource = null;
			_queue.Clear();
			foreach (IRound round in _roundCollection)
			{
				UnSubscribeRound(round);
				DimScene(round.Scene, false);
				round.OnEnded -= OnRoundEnded;
				round.Stop(true);

				if (_rootScene.Children.Contains(round.Scene))
				{
					_rootScene.RemoveSceneInUiThread(round.Scene);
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

		/// <summary>
		/// A single fade node is shared, placed behind the popup's content at draw order -1 and
		/// removed when the popup goes away.
		/// </summary>
		private void DimScene(ContainerNode scene, bool isDim, float fade = 0.5f)
		{
			if (scene == null || _dimmedScene == null)
				return;

			if (isDim)
			{
				_dimmedScene.Fade = fade;
				_dimmedScene.DrawOrder = -1;
				scene.AddSceneAsChild(_dimmedScene);
			}
			else
			{
				scene.RemoveSceneInUiThread(_dimmedScene);
			}
		}

		private void AddToDelayRounds(IRound round)
		{
			if (round == null) return;
			if (_delayRemoveRounds.All(r => r.SceneFile != round.SceneFile))
				_delayRemoveRounds.Add(round);
		}

		private void RemoveFromDelayRounds(IRound round)
		{
			if (round == null) return;
			// ToArray copies the matches first so removal does not alter the list being
			// enumerated.
			foreach (var r in _delayRemoveRounds.Where(r => r.SceneFile == round.SceneFile).ToArray())
			{
				_delayRemoveRounds.Remove(r);
			}
		}

		public bool IsBusy => _queue.IsBusy;
	}
}
