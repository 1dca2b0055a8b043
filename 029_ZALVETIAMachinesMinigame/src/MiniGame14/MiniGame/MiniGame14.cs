/*
 * Runs a lobby of sub-game buttons, then hosts whichever of three sub-games the player picks. The
 * constructor sums each lobby entry's progress and running unlock terms, which
 * FillSelectionControls and ShowTooltip use to lock buttons and fill step or level tooltips. A
 * lobby pick sends a start request, and a response that arrives while m_isInLobby is still true
 * goes to StartSubGame, which swaps the lobby scene for the sub-game's scene. After that, picks
 * become selection requests sent one at a time, with later picks queued. When a response reports
 * the bonus as closed, Finish shows the sub-game's win popup.
 */
using System;
using Slots.Common.Screen;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Shared;
using static ZALVETIA.Machines.Shared.Utils;
using JetBrains.Annotations;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;
using Evtero.Storage;
using Slots.Common.API;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;
using Color = Evtero.Color;

namespace ZALVETIA.Machines.Minigame.MiniGame14.MiniGame {
	public class MiniGame14 : MiniGamePlugin{
		/// <summary>
		/// Sub-game id meaning a restore should land in the lobby rather than inside a sub-game.
		/// </summary>
		private const int RESTORE_LOBBY_ID = -1;
		/// <summary>
		/// Only the first three lobby entries map to playable sub-games; StartSubGame's switch
		/// handles ids 0 to 2.
		/// </summary>
		private const int MINI_GAMES_AVAILABLE = 3;

		private PluginConfiguration m_configuration;
		/// <summary>
		/// Id of the last sub-game whose start was requested; StartSubGame picks the sub-game type
		/// from it, and it stays Int32.MinValue until a request is sent.
		/// </summary>
		private int m_subId = Int32.MinValue;
		private bool m_isInLobby;
		private ISubGame14 m_subGame;
		private readonly int m_userLevel;
		private readonly int m_userProgress;
		private readonly List<BonusGameInfo> m_bonusLobbyInfo;
		/// <summary>
		/// Selection requests sent but not yet answered; raised in SendSelectionRequest and lowered
		/// in OnSelectionResponse.
		/// </summary>
		private int m_responsesPending;
		/// <summary>
		/// Picks made while a request is outstanding, sent in arrival order, one per response.
		/// </summary>
		private readonly Queue<int> m_selectionQueue = new Queue<int>(MINI_GAMES_AVAILABLE + 1);
		private ActionActivator m_tooltipActivator;
		private ActionActivator m_lobbyActivator;
		/// <summary>
		/// Arrow videos built in FillSelectionControls; Start plays them once and then drops the
		/// list.
		/// </summary>
		private List<VideoSceneObject> m_lobbyVideos;
		/// <summary>
		/// Number of road segments GetLegth counts as fully walked; starting at -1 means the first
		/// passed entry makes it 0.
		/// </summary>
		private int m_countPartRoadFull = -1;
		/// <summary>
		/// Per lobby entry: that game's own progress, and the running total of termToOpen up to and
		/// including it.
		/// </summary>
		private readonly List<Tuple<int, int>> m_userProgressForEveryGame = new List<Tuple<int, int>>();
		private SceneObject m_containerScene;
		private bool isHackEnabled = false;
		private bool m_restoredSubGame;
		private const string PATTERN_NAME_ROAD = @"R{0}";
		private const string PATTERN_ANIMATION_ROAD_MOVE = @"bonus/lobby/road/{0}_move{1}";
		private const string PATTERN_ANIMATION_ROAD_LIGHT = @"bonus/lobby/road/{0}_light{1}";
		private const string PATTERN_ANIMATION_STEPS = @"bonus/lobby/road/{0}_step{1}";


		/// <summary>
		/// The start params must be a StartParams14, since the casts below throw for any other
		/// type; a null bonusLobbyInfo leaves both totals at 0.
		/// </summary>
		public MiniGame14(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher,
			SlotsGame game, Evtero.Content.IContentManager commonContentManager) : base(1, 14, gameService, startParams, dispatcher, game, commonContentManager){
			m_isInLobby = true;
			_currRound = 0;

			// User params.
			var userLevel = ((StartParams14) startParams).userLevel;
			var bonusLobbyInfo = ((StartParams14) startParams).bonusLobbyInfo;
			m_userLevel = userLevel;
			m_bonusLobbyInfo = bonusLobbyInfo;

			var userProgress = 0;
			var termToOpen = 0;
			if(bonusLobbyInfo != null){
				foreach(var bonusGameInfo in bonusLobbyInfo){
					userProgress += bonusGameInfo.userProgress;
					termToOpen+=bonusGameInfo.termToOpen;
					// Item2 is cumulative: termToOpen values 5, 10, 20 give 5, 15, 35, the total
					// progress needed to unlock each game.
					m_userProgressForEveryGame.Add(new Tuple<int, int>(bonusGameInfo.userProgress, termToOpen));
				}
			}

			m_userProgress = userProgress;
			Log.Debug("MiniGame14: userProgress=" + userProgress + ", userLevel=" + userLevel);
		}

#region Override

		public override void Create(){
			base.Create();

			// The using block disposes the package storage once the configuration has been read
			// from it.
			using (var packageStorage = Utils.GetPackageStorage(_game.Platform, "game14_common.zip"))
				m_configuration = new PluginConfiguration(packageStorage.Value);
		}

		/// <summary>
		/// No server call happens at plugin start; the base gets an empty response, and the real
		/// start request is sent per sub-game.
		/// </summary>
		protected override Task<BonusLevelResponse> StartRequest(){
			return Task.FromResult(new BonusLevelResponse());
		}

		/// <summary>
		/// Switches from the lobby folder to the sub-game's path once StartSubGame clears
		/// m_isInLobby, so m_subGame must be set before any non-lobby call.
		/// </summary>
		protected override string GetRoundPath(){
			if(m_isInLobby)
				return _bonusPath + "/lobby/";

			return m_subGame.GetContentPath();
		}

		protected override string GetFinishPath(int forRound, bool isWinning){
			return null;
		}

		/// <summary>
		/// Six lobby buttons are looked up through the pattern below.
		/// </summary>
		protected override int GetSelectionsAvailable(int forRound){
			return 6;
		}

		protected override string GetSelectionsPattern(int forRound){
			return "button{0}.button";
		}

		protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage){
		}

		protected override SceneObject BuildStartScene(){
			return null;
		}

		/// <summary>
		/// The arrow videos are started here and the list is nulled so a later Start does not
		/// restart them; the lobby pulse animation starts too.
		/// </summary>
		public override void Start(){
			base.Start();

			if(m_lobbyVideos != null){
				foreach(var videoSceneObject in m_lobbyVideos){
					videoSceneObject.VideoPlayer.Start(0);
				}

				m_lobbyVideos = null;
			}

			m_lobbyActivator?.Start();
		}

		protected override SceneObject BuildMainScene(){
			var subGameId = ((StartParams14) _startParams).restoreSubGameId;
			// Example: restoreSubGameId 1 on a restored session goes straight into sub-game 1,
			// while -1 or any id of 3 and above builds the lobby.
			m_restoredSubGame = _startParams.IsRestored && subGameId != RESTORE_LOBBY_ID &&
			                    subGameId < MINI_GAMES_AVAILABLE;
			if (m_restoredSubGame) {
			    // The base scene build is skipped on this path, so the round content manager the
			    // sub-game loads from is created here.
			    _roundContentManager = CreateManagedContentManager(_game.Platform, _globalContentManager, this.GetPackageName());
				// directly=true blocks until the start response arrives; StartSubGame treats a
				// restored session with a null _mainScene as this path.
				SendSubgameStartRequest(subGameId, true);
				return null;
			}

			var root = base.BuildMainScene();

			m_containerScene = root.FindById<SceneObject>("container");
		    // Tooltip pieces start hidden; ShowTooltip shows them when a button is pressed.
		    SetVisibility(root.FindById<SceneObject>("arr1.sprite"), false);
			SetVisibility(root.FindById<SceneObject>("stepsneed.sprite"), false);
			SetVisibility(root.FindById<SceneObject>("stepsneed.textsprite"), false);
			SetVisibility(root.FindById<SceneObject>("opendoors.textsprite"), false);
			SetVisibility(root.FindById<SceneObject>("paint.textsprite"), false);
			SetVisibility(root.FindById<SceneObject>("winin.textsprite"), false);
		    // With m_hasRoad false, OnItemSelected sends a lobby pick straight to the start
		    // request without the road animation.
		    m_hasRoad = false;

			var pickPinkAnimations = _roundContentManager.Load<Animation[]>(GetRoundPath() + "pick_pink.tween");
			var pickYellowAnimations = _roundContentManager.Load<Animation[]>(GetRoundPath() + "pick_yellow.tween");

			var actionBuilder = new ActionBuilder();
			var actionYellowText =
				actionBuilder.BuildAction(root.FindById<SceneObject>("pickyellow.textsprite"), pickYellowAnimations[0]);
			var actionYellowSprite =
				actionBuilder.BuildAction(root.FindById<SceneObject>("pickyellow.sprite"), pickYellowAnimations[0]);

			var actionPinkText =
				actionBuilder.BuildAction(root.FindById<SceneObject>("pickpink.textsprite"), pickPinkAnimations[0]);
			var actionPinkSprite =
				actionBuilder.BuildAction(root.FindById<SceneObject>("pickpink.sprite"), pickPinkAnimations[0]);

			// The four pick labels pulse together as one repeated parallel action; it is started
			// in Start and stopped when a game is picked or on Destroy.
			m_lobbyActivator = new ActionActivator(_game.FramePulse, new RepeatInterval(new ParallelInterval(
				actionYellowText, actionYellowSprite, actionPinkText, actionPinkSprite), 0));


			return root;
		}
	    /// <summary>
	    /// Builds one activator per road segment from GetLegth's result: each fully walked segment
	    /// animates at the next entry's termToOpen, and the segment in progress at m_countSteps.
	    /// With count 0 and 3 steps this gives one activator for R1 using
	    /// "bonus/lobby/road/1_move3" and "1_step3".
	    /// </summary>
	    private void SetLenghRoad() {
			GetLegth();
			for(int i = 0; i < m_countPartRoadFull+1; i++) {
				var actions = new List<AbstractIntervalAction>();
				int segmentSteps = m_countPartRoadFull==i ? m_countSteps:m_bonusLobbyInfo[i+1].termToOpen;
				actions.AddRange(Utils.BuildItemActions(m_containerScene, string.Format(PATTERN_NAME_ROAD, (i+1)), string.Format(PATTERN_ANIMATION_ROAD_MOVE, i+1, segmentSteps)));
				var roadAction = new ParallelInterval(actions);
				var actionsLight = new List<AbstractIntervalAction>();
				actionsLight.AddRange(Utils.BuildItemActions(m_containerScene, string.Format(PATTERN_NAME_ROAD, (i+1)), string.Format(PATTERN_ANIMATION_STEPS, i+1, segmentSteps)));
				var stepsLightAction = new ParallelInterval(actionsLight);
				AddActivator(new ActionActivator(_game.FramePulse, new ParallelInterval(roadAction, stepsLightAction)), true);
			}
	    }

	    /// <summary>
	    /// Finds the first entry whose cumulative term reaches total progress, sets m_countSteps to
	    /// the progress past the previous entry's total, and counts each earlier entry. Example:
	    /// totals 5 and 15 with progress 8: entry 0 fails (count becomes 0), entry 1 matches, so
	    /// steps = 8 - 5 = 3. m_countPartRoadFull is never reset, so the result holds only for a
	    /// single call.
	    /// </summary>
	    private void GetLegth() {
		   for(int i = 0; i < m_userProgressForEveryGame.Count; i++) {
				if(m_userProgressForEveryGame[i].Item2 >= m_userProgress && m_userProgress!=0) {
					m_countSteps = m_userProgress - m_userProgressForEveryGame[i-1].Item2;
					break;
				}
				else m_countPartRoadFull +=1;
			}
			
	    }

	    private int m_countSteps;
	    private bool m_hasRoad;

	    protected override void FillSelectionControls(SceneObject scene){
			base.FillSelectionControls(scene);
			if (m_bonusLobbyInfo != null)
			{
				var container = scene.FindById<SceneObject>("container");
				// Lock sprite path shared by every locked button.
				var lockSpriteName = GetRoundPath() + "" + "_i_lock.spr";
				int termToOpen = 0;
				for (int i = 0; i < _selectionControls.Count; i++)
				{
					// Buttons beyond the lobby info list are always locked.
					if (i >= m_bonusLobbyInfo.Count){
						EnableGameBtn(i, false, lockSpriteName, container);
					}
					else
					{
						var bonusGameInfo = m_bonusLobbyInfo[i];
						termToOpen += bonusGameInfo.termToOpen;
						// Example: terms 5, 10, 20, progress 8 and a high enough level give
						// running totals 5, 15, 35, enabling only button 0; index 3 and above
						// stays locked even when the other tests pass.
						var enabled = m_userProgress >= termToOpen && m_userLevel >= bonusGameInfo.availableFromlevel && i<3;
						EnableGameBtn(i, enabled, lockSpriteName, container);

					    // A playable game the user has no progress in gets a looping arrow video,
					    // which Start plays.
					    if (enabled && bonusGameInfo.userProgress==0) {
							var arrowObject = scene.FindById<SceneObject>(string.Format("arrow{0}.placeholder", i+1));
							if(arrowObject != null){
							    var video = new VideoSceneObject(_game, _roundContentManager) {
							        VideoName = GetRoundPath() + "arrow.bik"
							    };
							    video.Initialize();
							    video.VideoPlayer.Loop = true;
							    arrowObject.AddChild(video);

							    if (m_lobbyVideos == null){
							        m_lobbyVideos = new List<VideoSceneObject>(1);
							    }

							    m_lobbyVideos.Add(video);
						    }
					    }
					}
				}
			}
			else
			{
				// Without lobby info every button gets a tooltip handler, though ShowTooltip
				// returns at once when m_bonusLobbyInfo is null.
				for (int i = 0; i < _selectionControls.Count; i++)
				{
					var btn = (Button) _selectionControls[i];
					// The for-loop variable is shared across iterations, so each handler captures
					// its own copy of the index.
					var choise = i;
					btn.StateChanged += (button, down) =>{
						if (down)
							ShowTooltip(choise);
					};
				}
			}
		}

		/// <summary>
		/// Wires one lobby button: an enabled button shows its tooltip when pressed, and a locked
		/// one gets an overlay button and a lock icon.
		/// </summary>
		private void EnableGameBtn(int index, bool enable, string lockSpriteName, SceneObject container)
		{
			var button = (Button) _selectionControls[index];
			button.Enable = enable;
			if (enable)
			{
				button.StateChanged += (item, down) =>{
					if (down)
						ShowTooltip(index);
				};
			}
			else
			{
				// The locked button is disabled, so a new button drawn one above it, with the same
				// touch area and position, handles presses and shows the lock tooltip.
				var lockBtn = new Button(_game, _roundContentManager);
				lockBtn.DrawOrder = button.DrawOrder + 1;
				lockBtn.TouchableArea = button.TouchableArea;
				lockBtn.TransformModel.Position = button.TransformModel.Position;
				lockBtn.StateChanged += (item, down) =>{
					if (down)
						ShowTooltip(index);
				};
				container.AddChild(lockBtn);

				// The lock icon is added only when the placeholder exists; index 0 looks for
				// "1lock.placeholder".
				var lockPlaceholder = container.FindById<SceneObject>(string.Format("{0}lock.placeholder", index + 1));
				if (lockPlaceholder != null)
				{
					var lockSprite = new SpriteSceneObject(_game, _roundContentManager){SpriteName = lockSpriteName};
					lockSprite.Initialize();
					lockPlaceholder.AddChild(lockSprite);
				}
			}
		}


		private void ShowTooltip(int selection){
			if (m_bonusLobbyInfo == null)
				return;
			if (selection < m_bonusLobbyInfo.Count)
			{
				var termToOpen = 0;
				// Running unlock term for this selection, as in FillSelectionControls.
				for (int i = 0; i <= selection; i++)
				{
					termToOpen += m_bonusLobbyInfo[i].termToOpen;
				}

				var bonusGameInfo = m_bonusLobbyInfo[selection];
				// Same unlock test as FillSelectionControls but without the index limit; an
				// unlocked entry at index 3 or above shows no tooltip.
				var enabled = m_userProgress >= termToOpen && !(m_userLevel < bonusGameInfo.availableFromlevel);
				if (enabled && selection >= MINI_GAMES_AVAILABLE)
					return;

				var scene = _mainScene;
				var stepsTooltipPlaceholder =
					scene.FindById<SceneObject>(string.Format("tooltip{0}.placeholder", selection + 1));
				var stepsTooltipSprite = scene.FindById<SceneObject>("stepsneed.sprite");
				var stepsTooltipTextSprite = scene.FindById<SceneObject>("stepsneed.textsprite");
				var stepsTextPh = scene.FindById<BitmapTextSceneObject>("steps.text");
				var requiredLevelTextPh = scene.FindById<BitmapTextSceneObject>("need.text");

				// Only one tooltip shows at a time: a running fade is ended before the next
				// tooltip appears.
				if (m_tooltipActivator != null)
				{
					m_tooltipActivator.End();
					m_tooltipActivator = null;
				}

				// Moves the whole tooltip group by one offset, so stepsneed.sprite lands on this
				// button's placeholder and the other pieces keep their layout relative to it.
				var offset = stepsTooltipPlaceholder.TransformModel.Position - stepsTooltipSprite.TransformModel.Position;
				stepsTooltipSprite.TransformModel.Position += offset;
				stepsTooltipTextSprite.TransformModel.Position += offset;
				stepsTextPh.TransformModel.Position += offset;
				requiredLevelTextPh.TransformModel.Position += offset;

				SceneObject[] tooltipObjects;
				if (!enabled)
				{
					// Example: a cumulative term of 15 with progress 8 shows 7; the value is
					// clamped to 0 when progress is enough but the level is too low.
					var stepsToGo = termToOpen - m_userProgress;
					if (stepsToGo < 0)
						stepsToGo = 0;
					stepsTextPh.TextRenderer.Text = "" + stepsToGo;
					requiredLevelTextPh.TextRenderer.Text = "" + bonusGameInfo.availableFromlevel;
					tooltipObjects = new[]{stepsTooltipSprite, stepsTooltipTextSprite, stepsTextPh, requiredLevelTextPh};
				}
				else
				{
					// Each of the first three games has its own message; any other index shows the
					// bubble alone.
					SceneObject messageObject = null;
					switch (selection)
					{
						case 0:
							messageObject = scene.FindById<SceneObject>("opendoors.textsprite");
							break;
						case 1:
							messageObject = scene.FindById<SceneObject>("paint.textsprite");
							break;
						case 2:
							messageObject = scene.FindById<SceneObject>("winin.textsprite");
							break;
					}

					tooltipObjects = messageObject != null ? new[]{stepsTooltipSprite, messageObject} : new[]{stepsTooltipSprite};
				}

				// The tooltip stays fully visible for 2000 ms, its alpha fades from 255 to 0 over
				// 500 ms, and then the pieces are hidden and the activator is cleared.
				var visibleColor = new Color(255, 255, 255, 255);
				var invisibleColor = new Color(255, 255, 255, 0);
				var colorAction =
					new InterpolateIntervalAction<Color>().WithParameters(500, visibleColor, invisibleColor,
						Color.LinearInterpolation);
				colorAction.ValueChange += v => {
					foreach (var sceneObject in tooltipObjects)
					{
						sceneObject.TransformModel.Color = v;
					}
				};

				var pauseAction = new EmptyIntervalAction();
				pauseAction.DurationInMilliseconds = 2000;
				var hideAction = new SequenceInterval(pauseAction, colorAction);
				hideAction.Done += () => {
					foreach (var sceneObject in tooltipObjects)
					{
						SetVisibility(sceneObject, false);
					}

					m_tooltipActivator = null;
				};

				foreach (var sceneObject in tooltipObjects)
				{
					SetVisibility(sceneObject, true);
					// Colour is reset to opaque because an earlier fade leaves the pieces
					// transparent.
					sceneObject.TransformModel.Color = visibleColor;
				}
				m_tooltipActivator = new ActionActivator(_game.FramePulse, hideAction);
				m_tooltipActivator.Start();
			}
		}

		protected override void UpdateTotalWinText(){
		}

		/// <summary>
		/// Handles both lobby picks and sub-game picks, since StartSubGame wires the sub-game's
		/// ItemSelected event to this method.
		/// </summary>
		protected override void OnItemSelected(int selection){
			if (!_sceneControlsEnabled)
				return;

			Log.Debug("OnItemSelected: selection=" + selection + (_cheatOnNextSelection ? " (cheating)" : ""));

			if (m_isInLobby){
                // The road branch moves the current segment one step further, then flashes every
                // walked segment three times, and only then stops the lobby pulse and music and
                // sends the start request; Done checks IsDisposed because the plugin can be
                // destroyed during the animation.
                if (m_hasRoad) {
                    var roadActionsForGame = new List<AbstractIntervalAction>();
					roadActionsForGame.AddRange(Utils.BuildItemActions(m_containerScene, string.Format(PATTERN_NAME_ROAD, (m_countPartRoadFull+1)), string.Format(PATTERN_ANIMATION_ROAD_MOVE, (m_countPartRoadFull+1), m_countSteps+1)));
					var progressRoadForGame = new ParallelInterval(roadActionsForGame);
					var pointForGameActions = new List<AbstractIntervalAction>();
					pointForGameActions.AddRange(Utils.BuildItemActions(m_containerScene, string.Format(PATTERN_NAME_ROAD, (m_countPartRoadFull+1)), string.Format(PATTERN_ANIMATION_STEPS, (m_countPartRoadFull+1), m_countSteps+1)));
					var pointForGameAction = new ParallelInterval(pointForGameActions);
					var appearingRoadAction = new List<AbstractIntervalAction>();
					for (int i = 0; i < m_countPartRoadFull + 1; i++) {
						var appearingRoadList = new List<AbstractIntervalAction>();
						int segmentSteps = m_countPartRoadFull==i ? m_countSteps+1:m_bonusLobbyInfo[i+1].termToOpen;
						appearingRoadList.AddRange(Utils.BuildItemActions(m_containerScene, string.Format(PATTERN_NAME_ROAD, (i+1)), string.Format(PATTERN_ANIMATION_ROAD_LIGHT, (i+1), segmentSteps)));
						var progressRoadAction = new ParallelInterval(appearingRoadList);
						appearingRoadAction.Add(progressRoadAction);
					}
					AbstractAction actionRoad = new SequenceInterval( 
						new ParallelInterval(progressRoadForGame,pointForGameAction),
						new RepeatInterval(new ParallelInterval(appearingRoadAction),3)
					);
					actionRoad.Done += () =>
					{
						if (!IsDisposed)
						{
							m_lobbyActivator?.Stop();
							m_lobbyActivator = null;
							_soundManager.Stop("bg_music");
							SendSubgameStartRequest(selection);
						}
					};
					AddActivator(new ActionActivator(_game.FramePulse, actionRoad),true);
				} else {
					SendSubgameStartRequest(selection);
					m_lobbyActivator?.Stop();
					m_lobbyActivator = null;
					_soundManager.Stop("bg_music");
				}
			}
			else
			{
				// Keeps at most one selection request in flight: a pick is sent directly only when
				// nothing is queued or pending; otherwise it is queued to keep its order.
				if (m_selectionQueue.Count <= 0 && m_responsesPending <= 0)
					SendSelectionRequest(selection);
				else
					m_selectionQueue.Enqueue(selection);
			}
		}

		private void SendSubgameStartRequest(int subId, bool directly = false){
			// Recorded before the request so StartSubGame can pick the sub-game type when the
			// response arrives.
			m_subId = subId;
			EnableControls(false);
			try
			{
			    if (!directly) {
				    // The retried call runs on the thread pool, and its result reaches the game
				    // thread only when the task completes successfully; a failed or cancelled task
				    // gives no response, and the controls stay disabled.
				    var task = Task.Run(() => _requestFacade.CallAndRepeatWhileFails(() => _gameService.BonusAsync<BonusLevelResponse>(subId, _subGameId, BonusAction.Start), CancellationToken));
				    task.ContinueWith(t => _dispatcher.ToGameThreadAsync(() => OnResponse(t.Result, subId)), TaskContinuationOptions.OnlyOnRanToCompletion);
			    }else {
				    // Restore path from BuildMainScene: blocks the calling thread until the
				    // retried call finishes, and an AggregateException returns with no response.
				    var task = _requestFacade.CallAndRepeatWhileFails(() => _gameService.BonusAsync<BonusLevelResponse>(subId, _subGameId, BonusAction.Start), CancellationToken);
					BonusLevelResponse resp;
					try {
						resp = task.Result;
					} catch (AggregateException){
						return;
					}
					_dispatcher.ToGameThreadAsync(() => OnResponse(resp, subId));
				}
			}
			catch (OperationCanceledException)
			{
				//ignore
			}
		}

		/// <summary>
		/// The counter is raised before the base send, so the decrement in OnSelectionResponse
		/// always has a matching increment.
		/// </summary>
		private void SendSelectionRequest(int selection){
			m_responsesPending++;
			base.SendSelectionRequest(selection);
		}

		protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection){
			_totalWin2 = response.amount;

			if (m_isInLobby)
				StartSubGame(response);
			else{
				m_responsesPending--;
				// "CLOSED" is compared after upper-casing, so any letter case ends the game; a
				// null state means the game is still running.
				var finished = response.bonusState != null && response.bonusState.ToUpperInvariant().Equals("CLOSED");
				m_subGame.ShowResult(response, localSelection);
				if (finished){
					EnableControls(false);
					// Finish waits for the sub-game's result animation and then for its
					// winning-popup delay.
					m_subGame.AnimationFinished += () =>{
						Finish(new FinishResult(response.totalWin, response.totalbet, true, true), m_subGame.GetWinningPopupDelay());	
					};
				}
				else if (m_selectionQueue.Count > 0 && m_responsesPending <= 0 && !IsDisposed){
					SendSelectionRequest(m_selectionQueue.Dequeue());
				}
			}
		}

		private void StartSubGame(BonusLevelResponse response){
			// Cleared first, so sub-game picks routed to OnItemSelected become selection requests
			// and GetRoundPath returns the sub-game's path.
			m_isInLobby = false;
			// Saved so VideoOnDone can put the root scene back after the start video.
			m_rootScenePosition = _rootScene.TransformModel.Position;

			ISubGame14 subgame = null;
			switch (m_subId){
				case 0:
					subgame = new SubGame1();
					// Only sub-game 0 gets its response values sorted ascending before Create.
					response.values.Sort();
					break;
				case 1:
					subgame = new SubGame2();
					break;
				case 2:
					subgame = new SubGame3();
					break;
			}

			m_subGame = subgame;
			subgame.ItemSelected += OnItemSelected;
			subgame.AnimationFinished += () => {
				EnableControls(true);
			};
			subgame.ControlsEnabled += EnableControls;
			subgame.Create(_game, _roundContentManager, response, _startParams, _rootScene);
			// A restored sub-game is positioned in the restore branch below instead.
			if (!m_restoredSubGame){
				subgame.Scene.CenterScene(_game);
				subgame.Scene.FixSlotCoordinateSystemPosition();
			}
			_rootScene.AddChild(subgame.Scene);

			if (_mainScene != null){
				RemoveFromMainScene(_mainScene, true);
				// The sub-game's scene is the main scene once the lobby's is taken away (a restore's has no lobby).
				_mainScene = m_subGame.Scene;
			}

			if (_startParams.IsRestored && _mainScene == null){
				_mainScene = m_subGame.Scene;
				var child = m_subGame.Scene.Children[0];
				if (child != null){
					// Example: a child width of 1400 with CoordinateSystem width 1024 and X 60
					// gives 1400 - (1024 + 120) = 256, so the scene moves 128 left before
					// centring.
					_mainScene.TransformModel.Position = new Vector2D(
						(_mainScene.TransformModel.Position.X - ((child.Size.Width) - (Utils.CoordinateSystem.Width + Utils.CoordinateSystem.X * 2)) * 0.5f),
						_mainScene.TransformModel.Position.Y);
					_mainScene.CenterScene(_game);
					_mainScene.FixSlotCoordinateSystemPosition();
				}
				AddFooterBorder();
			}

			var video = subgame.GetStartVideo();
			if (video!=null)
			{
				m_videPlayer = video.VideoPlayer;
				m_videPlayer.Done += VideoOnDone;
				video.FixSlotCoordinateSystemPosition();
				// The video origin is shifted by the root-to-video offset, and the maximum draw
				// order puts the video above everything else.
				video.TransformModel.Origin += _rootScene.TransformModel.Position - video.TransformModel.Position;
			    video.DrawOrder = int.MaxValue;
				if (!Utils.IsIPad)
					video.CenterScene(_game);
				_rootScene.AddChild(video);
			}

			// A fresh sub-game keeps controls disabled until it raises AnimationFinished or
			// ControlsEnabled; a restored one is playable at once.
			EnableControls(_startParams.IsRestored);
			subgame.Start();
		}

		/// <summary>
		/// Unhooks itself so it runs once, and puts the root scene back at the position
		/// StartSubGame saved.
		/// </summary>
		private void VideoOnDone(){
			m_videPlayer.Done -= VideoOnDone;
			m_videPlayer = null;
			_rootScene.TransformModel.Position = m_rootScenePosition;
		}

		/// <summary>
		/// The finish scene is the sub-game's win popup, centred, with the background music
		/// stopped.
		/// </summary>
		protected override SceneObject BuildFinishScene(bool isWinning){
			_soundManager?.Stop("bg_music");
			var winPopup = m_subGame.GetWinningPopup();

			return CenterScene(winPopup);
		}

		/// <summary>
		/// Stops the lobby pulse before the base teardown and destroys the sub-game after it.
		/// </summary>
		public override void Destroy(){
			if (m_lobbyActivator != null)
			{
				m_lobbyActivator.Stop();
				m_lobbyActivator = null;
			}

			base.Destroy();
			m_subGame?.Destroy();
		}

		private Evtero.Video.VideoPlayer m_videPlayer;
		private Vector2D m_rootScenePosition;
		#endregion
	}
}
