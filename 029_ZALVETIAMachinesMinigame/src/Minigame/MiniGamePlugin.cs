/*
 * Runs a pick-style bonus minigame as a plugin. It asks the game service for the bonus start
 * state, builds a root scene that holds the current round's scene with selectable controls and an
 * optional intro popup, sends each pick to the server and passes the reply to the subclass, then
 * shows a win or lose finish popup and raises close requests. The host drives it in order:
 * CreateLoadingScreen, CreateAsync (which runs Create on a worker task), Load, Start, then
 * Stop/Pause, Unload and Destroy. Every content manager made through CreateManagedContentManager
 * is tracked in one list, so Unload and Destroy can release them. IsDisposed and a plugin-owned
 * cancellation token stop late replies and delayed actions after Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Loading;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.Slot;
using Evtero;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Ext.Scene;
using Evtero.Input;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Machines;
using Slots.Common.Navigation;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;
using VideoSceneObject = Evtero.Scene.V1.VideoSceneObject;

namespace ZALVETIA.Machines.Minigame.MiniGame
{
	public abstract class MiniGamePlugin : IBonusGamePlugin, IPlugin, INavigationBackSupport
	{
		public bool IsMiniGame
		{
			get
			{
				return true;
			}
		}

		public event EventHandler<CloseRequestEventArgs> CloseRequest;

		public event EventHandler<CountChangedEventArgs> PointsChanged;

		public event EventHandler<CountChangedEventArgs> ExperienceChanged;

		public event EventHandler<CountChangedEventArgs> ExperienceMultiplierChanged;

		public event EventHandler<PayToPlayBonusGameEventArgs> PayToPlayBonusGame;

		public event Action Disposing;

		public int GameId
		{
			get
			{
				return this._gameId;
			}
		}

		public int SubGameId
		{
			get
			{
				return this._subGameId;
			}
		}

		/// <summary>
		/// Valid only after CreateAsync, which creates the token source; Destroy cancels it.
		/// </summary>
		protected CancellationToken CancellationToken
		{
			get
			{
				return this._cancellationTokenSource.Token;
			}
		}

		public bool IsDisposed { get; private set; }

		public GameComponent Scene
		{
			get
			{
				return this._rootScene;
			}
		}

		/// <summary>
		/// Null when no loading screen has been created or after DestroyLoadingScreen has cleared
		/// it.
		/// </summary>
		public GameComponent LoadingScene
		{
			get
			{
				ILoadingScreen loadingScreen = this._loadingScreen;
				return ((loadingScreen != null) ? loadingScreen.Scene : null);
			}
		}

		/// <summary>
		/// Set by ShowFinishScreen and read back through GetWin.
		/// </summary>
		public double ResultingWin { get; set; }

		/// <summary>
		/// The default of -1 makes both loops in FillSelectionControls run zero times, so a
		/// subclass must override this for any control to be wired.
		/// </summary>
		protected virtual int GetSelectionsAvailable(int forRound)
		{
			return -1;
		}

		/// <summary>
		/// A format string whose {0} receives a 1-based index: a pattern "pick{0}" with three
		/// selections yields ids pick1, pick2 and pick3.
		/// </summary>
		protected virtual string GetSelectionsPattern(int forRound)
		{
			return "";
		}

		/// <summary>
		/// Registers scene readers and providers on the game and on the process-wide default reader
		/// manager before anything loads. It also creates a tracked round content manager;
		/// BuildMainScene later replaces the reference, but the first manager stays in the list and
		/// is released with the others.
		/// </summary>
		protected MiniGamePlugin(int gameId, int subGameId, IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
		{
			this._gameId = gameId;
			this._subGameId = subGameId;
			this._gameService = gameService;
			this._startParams = startParams;
			this._dispatcher = dispatcher;
			this._game = game;
			// The game reads the V1 scenes (the loading screen, the popups) and the V2 rounds through these, as a V2 game registers them.
			Evtero.V1.SceneV1Support.AddSupport(game);
			game.MediaProviders.AddProvider(typeof(Evtero.Media.ISceneV2ResourceProvider), new Evtero.Media.SceneV2ResourceProvider());
			ContentTypeReaderManager.DefaultManager.AddReader(new Evtero.Content.SceneResourceReader());
			ContentTypeReaderManager.DefaultManager.AddReader(new ActionsResourceReader());
			ContentTypeReaderManager.DefaultManager.AddReader(new StateMachineResourceReader());
			this._globalContentManager = commonContentManager;
			// Created here so DimScene, OnStartBtnPressed and ShowFinishScreen can read element
			// ids; a subclass may replace it after the base constructor runs.
			this.ResConfig = new MiniGamePlugin.MiniGameResConfig();
			this._roundContentManager = this.CreateManagedContentManager(this._game.Platform, this._globalContentManager, this.GetPackageName());
		}

		protected virtual void OnBeforeUpdateFrame(float gameTime)
		{
		}

		/// <summary>
		/// A replayed bonus is requested with BonusAction.Play and a fresh one with Start. The
		/// start round comes from the launch parameters, and no cheat is sent.
		/// </summary>
		protected virtual async Task<BonusLevelResponse> StartRequest()
		{
			return await this._gameService.BonusAsync<BonusLevelResponse>(this._startParams.StartRound, this._subGameId, this._startParams.IsReplayBonusGame ? BonusAction.Play : BonusAction.Start, ApiRequest.Cheat.None);
		}

		/// <summary>
		/// Reading this consumes the flag: the first read after ActivateCheat returns Round6 and
		/// resets it, so later reads return None. SendSelectionRequest reads it inside its lambda,
		/// so if the facade calls the lambda again on a retry, the retry sends None.
		/// </summary>
		protected ApiRequest.Cheat Cheat
		{
			get
			{
				ApiRequest.Cheat result = this._cheatOnNextSelection ? ApiRequest.Cheat.Round6 : ApiRequest.Cheat.None;
				this._cheatOnNextSelection = false;
				return result;
			}
		}

		/// <summary>
		/// When the footer pack loads, it is tracked for release and _isIpadMinigameFooter is set,
		/// which makes ShowFinishScreen use DimSceneV2 instead of DimScene.
		/// </summary>
		protected void AddFooterBorder()
		{
			IContentManager commonPack = this.AddIPadFooterBorder(this._globalContentManager);
			if (commonPack != null)
			{
				this._contentMangers.Add(commonPack);
				this._isIpadMinigameFooter = true;
			}
		}

		/// <summary>
		/// Runs as async void. Cancellation from Destroy is swallowed, so a pick in flight when the
		/// plugin closes simply never reaches OnResponse. The zero-based selection index is passed
		/// through unchanged.
		/// </summary>
		protected async void SendSelectionRequest(int selection)
		{
			try
			{
				this.OnResponse(await this._requestFacade.CallAndRepeatWhileFails<BonusLevelResponse>(() => this._gameService.BonusAsync<BonusLevelResponse>(selection, this._subGameId, BonusAction.Select, this.Cheat), this.CancellationToken), selection);
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Builds a composite manager over the common pack and the named package, and adds it to
		/// the tracked list that Unload and Destroy walk.
		/// </summary>
		protected IContentManager CreateManagedContentManager(Evtero.Platform.IPlatform platform, IContentManager common, string package)
		{
			IContentManager result = CompositeContentManager.Build(this._game, common, package, true);
			this._contentMangers.Add(result);
			return result;
		}

		/// <summary>
		/// Removing the manager from the list before disposing it keeps Destroy's final loop from
		/// disposing it a second time.
		/// </summary>
		protected void DestroyManagedContentManager(IContentManager manager)
		{
			this._contentMangers.Remove(manager);
			manager.Dispose();
		}

		public virtual void CreateLoadingScreen()
		{
			this._loadingScreen = new LoadingScreenV1(this._game, this._globalContentManager, this.GetPackageName());
		}

		/// <summary>
		/// Requires CreateLoadingScreen to have run first.
		/// </summary>
		public virtual void DestroyLoadingScreen()
		{
			this._loadingScreen.Dispose();
			this._loadingScreen = null;
		}

		/// <summary>
		/// The start request uses the plugin's own token, not the host's. The host token is only
		/// checked after the reply arrives, and it throws there if cancelled. Create then runs
		/// through Task.Run, so scene building happens off the caller's thread.
		/// </summary>
		public async Task CreateAsync(ContainerNode contestContainerNode, Evtero.Size leftSideInteractivePanelsSize, PluginFeatures pluginFeatures, CancellationToken token, IRequestFacade requestFacade, ISocialService socialService, IEventAggregator eventAggregator)
		{
			this._requestFacade = requestFacade;
			this._socialService = socialService;
			this._cancellationTokenSource = new CancellationTokenSource();
			this._bonusStartGameMessage = await this._requestFacade.SafeCall<BonusLevelResponse>(() => this.StartRequest(), this.CancellationToken);
			token.ThrowIfCancellationRequested();
			await Task.Run(delegate()
			{
				this.Create();
			});
		}

		/// <summary>
		/// HandleRestore must run before the scenes and sound are built, because it sets
		/// _currRound, and GetRoundPath and PathForSoundManager derive their paths from that value.
		/// The loading screen moves to 30 and then 50 along the way.
		/// </summary>
		public virtual void Create()
		{
			this._loadingScreen.Advance(30f);
			if (this._startParams.IsRestored)
			{
				this.HandleRestore(this._bonusStartGameMessage);
			}
			MiniGamePlugin.Log.Debug(string.Concat(new object[]
			{
				"MiniGame.Create: gameId=",
				this._gameId,
				", subGameId=",
				this._subGameId,
				this._startParams.IsRestored ? ", is restored" : ""
			}), null);
			this._loadingScreen.Advance(50f);
			this._rootScene = new SceneObject(this._game);
			Utils.AddIpadScale(this._rootScene.TransformModel);
			this._soundManager = BaseSoundManager.Manager(this._game, StateType.Restorable, new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", this.PathForSoundManager()));
			Utils.AddColorModulateEffect(this._rootScene, this._game);
			ReelsEngine.V2ToV3Migration.GameComponentExtensions.GetRenderStates(this.Scene).BlendState = this._game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
			// Must exist before BuildMainScene, because FillSelectionControls clears the list and
			// adds to it.
			this._selectionControls = new List<SceneObject>(5);
			SceneObject mainScene = this.BuildMainScene();
			this._mainScene = mainScene;
			if (mainScene != null)
			{
				this.AddFooterBorder();
				// The scene is detached from any parent it was built under before being placed
				// under the root scene.
				SceneObject parent = mainScene.Parent;
				if (parent != null)
				{
					parent.RemoveChild(mainScene, ComponentRemoveMode.Detach);
				}
				this._rootScene.AddChild(mainScene);
			}
			if (this.ShowStartUpScreen())
			{
				// BuildStartScene needs _mainScene, because DimScene and CenterScene read its
				// container.
				SceneObject startScene = this.BuildStartScene();
				if (startScene != null)
				{
					// Picks stay disabled, and the Start marker makes OnNavigateBack act as a
					// press of the start button.
					this.EnableControls(false);
					this._rootScene.AddChild(startScene);
					this._popupOpened = MiniGamePlugin.PopupOpened.Start;
				}
			}
			this.UpdateTotalWinText();
			// Unsubscribed in Destroy.
			this._game.FramePulse.FramePulsate += this.OnBeforeUpdateFrame;
		}

		public virtual void Start()
		{
			ISoundManager soundManager = this._soundManager;
			if (soundManager == null)
			{
				return;
			}
			soundManager.Play("bg_music", true, false);
		}

		/// <summary>
		/// Reports the win recorded by OnGameFinished, if there is one, as a points change.
		/// </summary>
		public void Stop()
		{
			this.FireTotalWin();
		}

		/// <summary>
		/// Deactivating the root scene freezes the visuals, and the sound manager, when present, is
		/// paused alongside it.
		/// </summary>
		public void Pause(bool pause)
		{
			if (this._rootScene != null)
			{
				this._rootScene.Active = !pause;
			}
			ISoundManager soundManager = this._soundManager;
			if (soundManager == null)
			{
				return;
			}
			soundManager.Pause(pause);
		}

		public void ActivateCheat()
		{
			this.OnCheatActivated();
		}

		protected virtual void OnCheatActivated()
		{
			MiniGamePlugin.Log.Debug("will cheat on next selection", null);
			this._cheatOnNextSelection = true;
		}

		/// <summary>
		/// The reply's level plus one becomes the current round, so a bonusLevel of 2 resumes at
		/// round 3, and the reply's amount restores the displayed total.
		/// </summary>
		protected virtual void HandleRestore(BonusLevelResponse bonusStartGameMessage)
		{
			this._currRound = (int)bonusStartGameMessage.bonusLevel + 1;
			this._totalWin2 = bonusStartGameMessage.amount;
		}

		/// <summary>
		/// Requires Create to have built the root scene; the loading screen moves to 80 and is then
		/// marked done.
		/// </summary>
		public virtual void Load(CancellationToken cancellationToken)
		{
			this._loadingScreen.Advance(80f);
			this._rootScene.Initialize();
			this._loadingScreen.Done();
		}

		/// <summary>
		/// Managers are only unloaded here and stay in the list; Destroy disposes them.
		/// </summary>
		public virtual void Unload()
		{
			GameComponent rootScene = this._rootScene;
			if (rootScene != null)
			{
				rootScene.Deinitialize();
			}
			foreach (IContentManager contentManager in this._contentMangers)
			{
				contentManager.UnLoad();
			}
		}

		/// <summary>
		/// Cancelling first stops pending selection requests, and setting IsDisposed stops delayed
		/// actions, late responses and RemoveFromMainScene work. Disposing handlers fire once and
		/// are then cleared. The intro is torn down here only if the start button was never
		/// pressed.
		/// </summary>
		public virtual void Destroy()
		{
			this._cancellationTokenSource.Cancel();
			this.IsDisposed = true;
			Action disposing = this.Disposing;
			if (disposing != null)
			{
				disposing();
				this.Disposing = null;
			}
			if (this._startScene != null)
			{
				this._rootScene.RemoveChild(this._startScene, ComponentRemoveMode.Detach);
				this._startScene.Dispose();
				this.DestroyManagedContentManager(this._startContentManager);
			}
			if (this._game != null)
			{
				this._game.FramePulse.FramePulsate -= this.OnBeforeUpdateFrame;
			}
			if (this._activators != null)
			{
				foreach (ActionActivator actionActivator in this._activators)
				{
					actionActivator.Stop();
				}
				this._activators = null;
			}
			// Turns picks off before ClearPrevious disposes the round scene and its controls.
			this.EnableControls(false);
			this.ClearPrevious();
			if (this._soundManager != null)
			{
				this._soundManager.StopAll();
				this._soundManager.Dispose();
				this._soundManager = null;
			}
			GameComponent rootScene = this._rootScene;
			if (rootScene != null)
			{
				rootScene.Dispose();
			}
			this._globalContentManager = null;
			if (this._contentMangers != null)
			{
				foreach (IContentManager contentManager in this._contentMangers)
				{
					contentManager.Dispose();
				}
				this._contentMangers.Clear();
			}
		}

		/// <summary>
		/// Picks are disabled at once, and the popup appears after the delay, which defaults to
		/// 2000 ms.
		/// </summary>
		protected virtual void Finish(FinishResult result, double delay = 2000.0)
		{
			this.EnableControls(false);
			this.FinishPopup(result, delay);
		}

		/// <summary>
		/// A null result skips the popup and requests a non-forced close at once. Otherwise the win
		/// is held for Stop to report, and the finish screen is shown after the delay unless the
		/// plugin is disposed by then.
		/// </summary>
		private void FinishPopup(FinishResult result, double delay)
		{
			if (result != null)
			{
				this.OnGameFinished(result.totalWin);
				this.BuildDelayedAction(delegate()
				{
					this.ShowFinishScreen(result);
				}, delay);
				return;
			}
			this.FireCloseRequest(new CloseRequestEventArgs(null));
		}

		protected virtual SceneObject BuildStartScene()
		{
			SceneBuilder sceneBuilder = new SceneBuilder();
			// A separate manager lets OnStartBtnPressed release the intro assets as soon as the
			// popup closes.
			this._startContentManager = this.CreateManagedContentManager(this._game.Platform, this._globalContentManager, this.GetPackageName());
			this._startScene = sceneBuilder.BuildScene(this._game, this._startContentManager, this._startContentManager.Load<SceneResource>(this.GetStartPath() + "scene.object"));
			this._startScene.FindById<AbstractButton>("start.button").Up += delegate(AbstractButton b, Touch t1, Touch t2)
			{
				this.OnStartBtnPressed();
			};
			// DimScene adds the fade to the root before Create adds the intro, so the fade sits
			// between the round scene and the popup.
			this.DimScene();
			this.CenterScene(this._startScene);
			return this._startScene;
		}

		/// <summary>
		/// The fade is tagged with backgroundLoadingSprite so OnStartBtnPressed can find and remove
		/// it. It copies the position, size and origin of the round scene's "container" child, or
		/// of its first child, so it covers only the play area.
		/// </summary>
		protected virtual void DimScene()
		{
			FadeSceneObject fade = new FadeSceneObject(this._game, 0.5f);
			fade.Id = this.ResConfig.backgroundLoadingSprite;
			SceneObject sceneObject = this._mainScene.FindById<SceneObject>("container") ?? this._mainScene.Children[0];
			Evtero.Models.TransformModel TransformModel = sceneObject.TransformModel;
			((SceneObject)fade).TransformModel.Position = new Evtero.Vector2D(TransformModel.Position.X, TransformModel.Position.Y);
			((SceneObject)fade).Size = new Evtero.Size(sceneObject.Size.Width, sceneObject.Size.Height);
			((SceneObject)fade).TransformModel.Origin = new Evtero.Vector2D(TransformModel.Origin.X, TransformModel.Origin.Y);
			this._rootScene.AddChild(fade);
		}

		/// <summary>
		/// Unlike DimScene, this fade is not tagged with an id, so OnStartBtnPressed cannot find
		/// it.
		/// </summary>
		protected void DimSceneV2(SceneObject container)
		{
			FadeSceneObject fade = new FadeSceneObject(this._game, 0.5f);
			container.AddChild(fade);
			this._rootScene.AddChild(container);
		}

		/// <summary>
		/// Restored games go straight to the round without the intro.
		/// </summary>
		protected virtual bool ShowStartUpScreen()
		{
			return !this._startParams.IsRestored;
		}

		/// <summary>
		/// Reached from the start button and from OnNavigateBack while the intro is open; it
		/// expects the intro scene and its manager to still exist.
		/// </summary>
		protected virtual void OnStartBtnPressed()
		{
			SceneObject sceneObject = this._rootScene.FindById<SceneObject>(this.ResConfig.backgroundLoadingSprite);
			if (sceneObject != null)
			{
				this._rootScene.RemoveChild(sceneObject, ComponentRemoveMode.Detach);
			}
			this._rootScene.RemoveChild(this._startScene, ComponentRemoveMode.Detach);
			this._startScene.Dispose();
			this._startScene = null;
			this.DestroyManagedContentManager(this._startContentManager);
			this._startContentManager = null;
			this._popupOpened = MiniGamePlugin.PopupOpened.Closed;
			this.EnableControls(true);
			this._soundManager.Play("start_button", false, false);
		}

		/// <summary>
		/// The new manager replaces _roundContentManager so ClearPrevious frees it. With the
		/// default fields, round 1 loads "bonus/round1/scene.object".
		/// </summary>
		protected virtual SceneObject BuildMainScene()
		{
			SceneBuilder sceneBuilder = new SceneBuilder();
			SlotsGame game = this._game;
			this._roundContentManager = this.CreateManagedContentManager(game.Platform, this._globalContentManager, this.GetPackageName());
			SceneObject sceneObject = sceneBuilder.BuildScene(game, this._roundContentManager, this._roundContentManager.Load<SceneResource>(this.GetRoundPath() + "scene.object"));
			this._textTotalWin = this.GetTotalWinText(sceneObject);
			this.FillSelectionControls(sceneObject);
			Utils.CenterScene(sceneObject, this._game);
			if (Utils.IsIPad)
			{
				Utils.FixSlotCoordinateSystemPosition(sceneObject);
			}
			return sceneObject;
		}

		/// <summary>
		/// Two wiring modes: existing Buttons found by id, or controls built by Utils.BuildButton.
		/// Every id produced by the pattern must exist in the scene. Each handler captures its own
		/// copy of the index and makes its control untouchable before calling OnItemSelected, so
		/// one control cannot be picked twice.
		/// </summary>
		protected virtual void FillSelectionControls(SceneObject scene)
		{
			string selectionsPattern = this.GetSelectionsPattern(this._currRound);
			int selectionsAvailable = this.GetSelectionsAvailable(this._currRound);
			this._selectionControls.Clear();
			if (this.AreSelectionsButtons())
			{
				for (int i = 0; i < selectionsAvailable; i++)
				{
					Button btnSelection = (Button)scene.FindById(string.Format(selectionsPattern, i + 1));
					int choise = i;
					btnSelection.Up += delegate(AbstractButton b, Touch t1, Touch t2)
					{
						((SceneObject)btnSelection).IsTouchable = false;
						this.OnItemSelected(choise);
					};
					this._selectionControls.Add(btnSelection);
					this.HandleSelectionControlInit(i, btnSelection, scene);
				}
				return;
			}
			for (int j = 0; j < selectionsAvailable; j++)
			{
				SceneObject selectionControl = Utils.BuildButton(string.Format(selectionsPattern, j + 1), scene, null, false);
				int choise = j;
				selectionControl.TouchEvent += delegate(SceneObject b, Evtero.Events.AbstractTouchEvent t)
				{
					selectionControl.IsTouchable = false;
					this.OnItemSelected(choise);
				};
				this._selectionControls.Add(selectionControl);
				this.HandleSelectionControlInit(j, selectionControl, scene);
			}
		}

		protected virtual void HandleSelectionControlInit(int selectionIndex, SceneObject control, SceneObject scene)
		{
		}

		/// <summary>
		/// Shows _totalWin2 with comma grouping; does nothing when the round scene has no total-win
		/// text.
		/// </summary>
		protected virtual void UpdateTotalWinText()
		{
			BitmapTextSceneObject textTotalWin = this._textTotalWin;
			if (textTotalWin == null)
			{
				return;
			}
			textTotalWin.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(this._totalWin2);
		}

		/// <summary>
		/// The win is recorded before the disposed check, so GetWin reports it even when no popup
		/// is shown. Text ids are chosen per win or lose case. The share checkbox is hidden whether
		/// it was built as a V1 or a V2 button. The back button requests a non-forced close. The
		/// popup is added after the fade so it draws above it.
		/// </summary>
		protected virtual void ShowFinishScreen(FinishResult result)
		{
			MiniGamePlugin.Log.Debug("ShowFinishScreen: " + result, null);
			this._totalWin2 = result.totalWin;
			this.ResultingWin = result.totalWin;
			if (this.IsDisposed)
			{
				return;
			}
			this._popupOpened = MiniGamePlugin.PopupOpened.Finish;
			SceneObject sceneObject = this.BuildFinishScene(result.isWinning);
			BitmapTextSceneObject totalWinText = sceneObject.FindById<BitmapTextSceneObject>(result.isWinning ? this.ResConfig.finalPopupTotalwin : this.ResConfig.finalPopupTotalwinLoseCase);
			BitmapTextSceneObject formulaText = sceneObject.FindById<BitmapTextSceneObject>(result.isWinning ? this.ResConfig.finalPopupFormula : this.ResConfig.finalPopupFormulaLoseCase);
			this.FillFinishScreenTotalWin(result, totalWinText);
			this.FillFininshScreenFormula(result, formulaText);
			AbstractButton sharebtn = sceneObject.FindById<AbstractButton>(this.ResConfig.finalPopupShareCheckbox);
			Evtero.Scene.V2.Widgets.AbstractButton oldSharebtn = sceneObject.FindById<Evtero.Scene.V2.Widgets.AbstractButton>(this.ResConfig.finalPopupShareCheckbox);
			if (sharebtn != null)
			{
				sharebtn.Hidden = true;
			}
			if (oldSharebtn != null)
			{
				oldSharebtn.Hidden = true;
			}
			sceneObject.FindById<SceneObject>(this.ResConfig.finalPopupBackButton).TouchEvent += delegate(SceneObject o, Evtero.Events.AbstractTouchEvent e)
			{
				CloseRequestEventArgs closeRequestArgs = new CloseRequestEventArgs(null);
				this.FireCloseRequest(closeRequestArgs);
			};
			if (sceneObject != null && !this._isIpadMinigameFooter)
			{
				this.DimScene();
			}
			else
			{
				this.DimSceneV2(new SceneObject(this._game));
			}
			this._rootScene.AddChild(sceneObject);
			this.PlayFinishSound(result);
		}

		protected void FireCloseRequest(CloseRequestEventArgs args)
		{
			EventHandler<CloseRequestEventArgs> closeRequest = this.CloseRequest;
			if (closeRequest == null)
			{
				return;
			}
			closeRequest(this, args);
		}

		/// <summary>
		/// Swaps the sound manager for one loaded from the finish path, for example
		/// "bonus/round2/win". bg_music loops only if the result says so, and moveToWinScreen plays
		/// once.
		/// </summary>
		protected virtual void PlayFinishSound(FinishResult result)
		{
			this._soundManager.Stop("bg_music");
			this._soundManager.Dispose();
			this._soundManager = BaseSoundManager.Manager(this._game, StateType.Restorable, new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", this.PathForFinishSoundManager(result.isWinning)));
			this._soundManager.Play("bg_music", result.isLooped, false);
			this._soundManager.Play("moveToWinScreen", false, false);
		}

		protected virtual string PathForFinishSoundManager(bool isWin)
		{
			return string.Format("bonus/round{0}/{1}", this._currRound, isWin ? "win" : "lose");
		}

		protected virtual void FillFinishScreenTotalWin(FinishResult result, BitmapTextSceneObject textWin)
		{
			textWin.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(result.totalWin);
		}

		/// <summary>
		/// The multiplier is totalWin / initialBet, so a win of 5000 on a bet of 250 gives the
		/// parts 20, 250 and 5000 joined as "x" and "=". A zero bet leaves the text untouched and
		/// avoids dividing by zero.
		/// </summary>
		protected virtual void FillFininshScreenFormula(FinishResult result, BitmapTextSceneObject textFormula)
		{
			if (Math.Abs(result.initialBet) > 0.0)
			{
				textFormula.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(result.totalWin / result.initialBet) + " x " + StringFormater.StringSeparatedByCommaFromNumber(result.initialBet) + " = " + StringFormater.StringSeparatedByCommaFromNumber(result.totalWin);
			}
		}

		/// <summary>
		/// Tries a V1 scene resource first. If that load returns null, the same path is built as a
		/// V2 scene, which is initialized explicitly and centered by Utils only. The manager is
		/// tracked and freed at Destroy.
		/// </summary>
		protected virtual SceneObject BuildFinishScene(bool isWinning)
		{
			SceneBuilder sceneBuilder = new SceneBuilder();
			IContentManager finishPackage = this.CreateManagedContentManager(this._game.Platform, this._globalContentManager, this.GetPackageName());
			SceneResource sceneResource = finishPackage.Load<SceneResource>(this.GetFinishPath(this._currRound, isWinning) + "scene.object");
			SceneObject result;
			if (sceneResource != null)
			{
				result = sceneBuilder.BuildScene(this._game, finishPackage, sceneResource);
				this.CenterScene(result);
			}
			else
			{
				Evtero.Scene.V2.Builders.V2.SceneBuilder sceneBuilder2 = new Evtero.Scene.V2.Builders.V2.SceneBuilder(this._game, finishPackage);
				Evtero.Resource.Scene.V2.SceneResource resource = finishPackage.Load<Evtero.Resource.Scene.V2.SceneResource>(this.GetFinishPath(this._currRound, isWinning) + "scene.object");
				result = sceneBuilder2.BuildSceneObject<SceneObject>("root", resource);
				((GameComponent)result).Initialize();
				Utils.CenterScene(result, this._game);
			}
			return result;
		}

		/// <summary>
		/// Off iPad, the origin is set so the popup's first child sits centered over the main
		/// "container". With a container 1000 wide at origin X 0 and position X 100, and a child
		/// 600 wide, origin X is -(400)*0.5 + 0 - 100 = -300. With heights 700 and 500, origin Y is
		/// -100.
		/// </summary>
		protected virtual SceneObject CenterScene(SceneObject scene)
		{
			if (Utils.IsIPad)
			{
				Utils.CenterScene(scene, this._game);
				Utils.FixSlotCoordinateSystemPosition(scene);
			}
			else
			{
				SceneObject sceneObject = scene.Children[0];
				SceneObject sceneObject2 = this._mainScene.FindById<SceneObject>("container") ?? this._mainScene.Children[0];
				scene.TransformModel.Origin = new Evtero.Vector2D(-(sceneObject2.Size.Width - sceneObject.Size.Width) * 0.5f + sceneObject2.TransformModel.Origin.X - sceneObject2.TransformModel.Position.X, -(sceneObject2.Size.Height - sceneObject.Size.Height) * 0.5f);
				Utils.CenterScene(scene, this._game);
			}
			return scene;
		}

		/// <summary>
		/// Always reports the back action as handled. With the intro open it behaves as the start
		/// button; otherwise the close is forced unless the finish popup is showing.
		/// </summary>
		public bool OnNavigateBack()
		{
			if (this._popupOpened == MiniGamePlugin.PopupOpened.Start)
			{
				this.OnStartBtnPressed();
				return true;
			}
			this.FireCloseRequest(new CloseRequestEventArgs(null)
			{
				IsForceClose = (this._popupOpened != MiniGamePlugin.PopupOpened.Finish)
			});
			return true;
		}

		protected void OnGameFinished(double totalWin)
		{
			this._totalWin = totalWin;
		}

		/// <summary>
		/// Reports only a positive win, and clears it so a second Stop reports nothing.
		/// </summary>
		private void FireTotalWin()
		{
			if (this._totalWin > 0.0)
			{
				this.FirePointsChanged(this._totalWin);
				this._totalWin = 0.0;
			}
		}

		public void Initialize()
		{
		}

		/// <summary>
		/// Marks the plugin disposed without releasing anything; Destroy does the release.
		/// </summary>
		public void Deinitialize()
		{
			this.IsDisposed = true;
		}

		/// <summary>
		/// For subGameId 12 this gives "game12_common", and the sound manager loads
		/// "game12_common.zip".
		/// </summary>
		protected string GetGameCommonPacakgeName()
		{
			return this.GetGlobalPckgName() + "_common";
		}

		protected string GetGlobalPckgName()
		{
			return string.Format("game{0}", this._subGameId);
		}

		/// <summary>
		/// With the default _bonusPath this is "bonus/intro/".
		/// </summary>
		protected string GetStartPath()
		{
			return this._bonusPath + "/intro/";
		}

		protected virtual string GetRoundPath()
		{
			return this._bonusPath + string.Format("/round{0}/", this._currRound);
		}

		/// <summary>
		/// Builds on GetRoundPath, so the base version uses _currRound rather than forRound; round
		/// 2 win gives "bonus/round2/win/".
		/// </summary>
		protected virtual string GetFinishPath(int forRound, bool isWinning)
		{
			return this.GetRoundPath() + (isWinning ? "win/" : "lose/");
		}

		public double GetWin()
		{
			return this.ResultingWin;
		}

		protected virtual BitmapTextSceneObject GetTotalWinText(SceneObject scene)
		{
			return scene.FindById<BitmapTextSceneObject>("totalwin.text");
		}

		protected virtual bool AreSelectionsButtons()
		{
			return true;
		}

		protected virtual string PathForSoundManager()
		{
			return string.Format("bonus/round{0}", this._currRound);
		}

		/// <summary>
		/// The flag gates OnItemSelected even when a control's touch state was changed elsewhere.
		/// </summary>
		protected virtual void EnableControls(bool enable)
		{
			this._sceneControlsEnabled = enable;
			if (this._selectionControls != null)
			{
				foreach (SceneObject selectionControl in this._selectionControls)
				{
					selectionControl.IsTouchable = enable;
				}
			}
		}

		/// <summary>
		/// Allows one pick in flight: controls are turned off before the request and stay off until
		/// EnableControls(true) is called again, for example by the subclass after handling the
		/// reply.
		/// </summary>
		protected virtual void OnItemSelected(int selection)
		{
			if (!this._sceneControlsEnabled)
			{
				return;
			}
			MiniGamePlugin.Log.Debug("OnItemSelected: selection=" + selection + (this._cheatOnNextSelection ? " (cheating)" : ""), null);
			this.EnableControls(false);
			this.SendSelectionRequest(selection);
			this._soundManager.Play("item", false, false);
		}

		/// <summary>
		/// Replies that arrive after disposal are logged but not handed to the subclass.
		/// </summary>
		protected void OnResponse(BonusLevelResponse response, int selection)
		{
			MiniGamePlugin.Log.Debug("OnResponse: amount=" + response.amount + ", icons=" + Utils.ToString<long>(response.icons), null);
			if (!this.IsDisposed)
			{
				this.OnSelectionResponse(response, selection);
			}
		}

		/// <summary>
		/// Receives the server reply and the zero-based index of the control that was picked.
		/// </summary>
		protected abstract void OnSelectionResponse(BonusLevelResponse response, int localSelection);

		/// <summary>
		/// Passing a null result closes without a finish popup.
		/// </summary>
		protected virtual void OnResponseError(BonusLevelResponse response)
		{
			this.Finish(null, 2000.0);
		}

		/// <summary>
		/// A null activator or one with no action is ignored. The Done handler is declared before
		/// it is assigned so it can unsubscribe itself and drop the activator from the list once
		/// the action completes; Destroy stops any still listed.
		/// </summary>
		protected void AddActivator(ActionActivator actvtr, bool autostart = false)
		{
			if (this._activators == null)
			{
				this._activators = new List<ActionActivator>();
			}
			if (actvtr?.Action != null)
			{
				Action doneAction = null;
				doneAction = delegate()
				{
					actvtr.Action.Done -= doneAction;
					this.RemoveActivator(actvtr);
				};
				actvtr.Action.Done += doneAction;
				this._activators.Add(actvtr);
				if (autostart)
				{
					actvtr.Start();
				}
			}
		}

		protected void RemoveActivator(ActionActivator activator)
		{
			if (this._activators != null && activator != null)
			{
				this._activators.Remove(activator);
			}
		}

		/// <summary>
		/// Runs on the game thread and blocks until that work finishes. A component with no parent
		/// is removed from _mainScene instead. Nothing happens after disposal or for a null
		/// component.
		/// </summary>
		protected void RemoveFromMainScene(GameComponent component, bool dispose = true)
		{
			this._dispatcher.ToGameThreadAsync(delegate()
			{
				if (!this.IsDisposed && component != null)
				{
					if (component.GetParent() != null)
					{
						ReelsEngine.V2ToV3Migration.GameComponentExtensions.RemoveChild(component.GetParent(), component, ComponentRemoveMode.Detach);
					}
					else
					{
						ReelsEngine.V2ToV3Migration.GameComponentExtensions.RemoveChild(this._mainScene, component, ComponentRemoveMode.Detach);
					}
					if (dispose)
					{
						component.Dispose();
					}
				}
			}).Wait();
		}

		/// <summary>
		/// Tears down the current round scene, its manager and its controls, and nulls _mainScene
		/// so a second call does nothing.
		/// </summary>
		protected virtual void ClearPrevious()
		{
			if (this._mainScene != null)
			{
				this._rootScene.RemoveChild(this._mainScene, ComponentRemoveMode.Detach);
				this._mainScene.Dispose();
				this.DestroyManagedContentManager(this._roundContentManager);
				this._roundContentManager = null;
				if (this._selectionControls != null)
				{
					foreach (SceneObject sceneObject in this._selectionControls)
					{
						sceneObject.Dispose();
					}
					this._selectionControls.Clear();
				}
				this._mainScene = null;
			}
		}

		private void FirePointsChanged(double count)
		{
			EventHandler<CountChangedEventArgs> pointsChanged = this.PointsChanged;
			if (pointsChanged == null)
			{
				return;
			}
			pointsChanged(this, new CountChangedEventArgs(count, false));
		}

		protected static void SetVisibility(SceneObject sceneObject, bool visible)
		{
			Utils.SetVisibility(sceneObject, visible);
		}

		/// <summary>
		/// The delay is truncated to whole milliseconds, so 2000.0 waits 2000 ms, and the action is
		/// skipped if the plugin was disposed meanwhile.
		/// </summary>
		protected async void BuildDelayedAction(MiniGamePlugin.DelayedAction action, double delay)
		{
			await Task.Delay((int)delay);
			if (!this.IsDisposed)
			{
				action();
			}
		}

		/// <summary>
		/// Initializes a non-looping video stretched and centered to the slot coordinate system's
		/// size, with width and height truncated to integers.
		/// </summary>
		public static VideoSceneObject CreateFullScreenVideo(string name, SlotsGame game, IContentManager cm)
		{
			VideoSceneObject videoSceneObject = new VideoSceneObject(game, cm, null)
			{
				VideoName = name
			};
			videoSceneObject.Initialize();
			videoSceneObject.VideoPlayer.Loop = false;
			videoSceneObject.TextureRenderer.StretchMode = Evtero.Renderers.StretchMode.Stretch;
			videoSceneObject.TextureRenderer.HorizontalAlignment = Evtero.Renderers.HAlignment.Center;
			videoSceneObject.TextureRenderer.VerticalAlignment = Evtero.Renderers.VAlignment.Center;
			((SceneObject)videoSceneObject).Size = new Evtero.Size((int)game.DeviceScreen.SlotCoordinateSystem.Width, (int)game.DeviceScreen.SlotCoordinateSystem.Height);
			return videoSceneObject;
		}

		/// <summary>
		/// Either the end of playback or a tap on the video stops the start_bonus sound and removes
		/// and disposes the video.
		/// </summary>
		protected void AddStartVideoHandlers(VideoSceneObject videoBig)
		{
			videoBig.VideoPlayer.Done += delegate()
			{
				this._soundManager.Stop("start_bonus");
				this.RemoveFromMainScene(videoBig, true);
			};
			Utils.BuildButton(videoBig, null, false);
			((SceneObject)videoBig).TouchEvent += delegate(SceneObject o, Evtero.Events.AbstractTouchEvent e)
			{
				this._soundManager.Stop("start_bonus");
				this.RemoveFromMainScene(videoBig, true);
			};
		}

		/// <summary>
		/// The maximum draw order puts the video above its siblings. The scene position is saved
		/// before the non-iPad fix so VideoOnDone can restore it, whether playback ends or is
		/// stopped.
		/// </summary>
		protected void AddFullScreenVideo(VideoSceneObject v, SceneObject scene)
		{
			v.DrawOrder = int.MaxValue;
			this.m_videPlayer = v.VideoPlayer;
			this.m_videPlayer.Done += this.VideoOnDone;
			this.m_videPlayer.Stopped += this.VideoOnDone;
			this.m_rootScenePosition = scene.TransformModel.Position;
			this.m_fixedScene = scene;
			if (!Utils.IsIPad)
			{
				Utils.FixSlotCoordinateSystemPosition(scene);
			}
			scene.AddChild(v);
		}

		/// <summary>
		/// Unsubscribes both events so the restore runs once per added video.
		/// </summary>
		private void VideoOnDone()
		{
			this.m_videPlayer.Done -= this.VideoOnDone;
			this.m_videPlayer.Stopped -= this.VideoOnDone;
			this.m_videPlayer = null;
			this.m_fixedScene.TransformModel.Position = this.m_rootScenePosition;
			this.m_fixedScene = null;
		}

		/// <summary>
		/// Shrinks text as numbers grow: 999 keeps scale 1, 5000 gets 0.9, 50000 gets 0.8, and
		/// 1,000,000 or more gets 0.65.
		/// </summary>
		protected Evtero.Vector2D GetScale(double number)
		{
			if (number < 1000.0)
			{
				return this.m_textScales[0];
			}
			if (number < 10000.0)
			{
				return this.m_textScales[1];
			}
			if (number < 1000000.0)
			{
				return this.m_textScales[2];
			}
			return this.m_textScales[3];
		}

		protected static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(MiniGamePlugin).Name, null);

		protected readonly int _gameId;

		protected readonly int _subGameId;

		protected readonly IGameService _gameService;

		protected BonusLevelResponse _bonusStartGameMessage;

		/// <summary>
		/// The win awaiting report; it is set by OnGameFinished and cleared by FireTotalWin.
		/// </summary>
		private double _totalWin;

		/// <summary>
		/// The total shown on screen; it is restored from the start reply and replaced by the
		/// finish result.
		/// </summary>
		protected double _totalWin2;

		protected BitmapTextSceneObject _textTotalWin;

		protected bool _cheatOnNextSelection;

		protected List<SceneObject> _selectionControls;

		/// <summary>
		/// Starts true, so picks work before the first EnableControls call.
		/// </summary>
		protected bool _sceneControlsEnabled = true;

		private readonly List<IContentManager> _contentMangers = new List<IContentManager>();

		private List<ActionActivator> _activators;

		/// <summary>
		/// Tracks which popup is open so OnNavigateBack can choose its action.
		/// </summary>
		protected MiniGamePlugin.PopupOpened _popupOpened;

		private SceneObject _startScene;

		private IContentManager _startContentManager;

		protected bool _isIpadMinigameFooter;

		protected SlotsGame _game;

		protected IContentManager _globalContentManager;

		protected IContentManager _roundContentManager;

		protected ISoundManager _soundManager;

		protected string _bonusPath = "bonus";

		/// <summary>
		/// Starts at round 1 unless HandleRestore resumes later; round paths and sound paths are
		/// built from it.
		/// </summary>
		protected int _currRound = 1;

		protected readonly MinigameStartParams _startParams;

		protected readonly IDispatcher _dispatcher;

		protected MiniGamePlugin.MiniGameResConfig ResConfig;

		protected SceneObject _rootScene;

		protected SceneObject _mainScene;

		protected ILoadingScreen _loadingScreen;

		private CancellationTokenSource _cancellationTokenSource;

		protected IRequestFacade _requestFacade;

		protected ISocialService _socialService;

		/// <summary>
		/// Indexed by GetScale in order from smallest to largest number.
		/// </summary>
		private readonly Evtero.Vector2D[] m_textScales = new Evtero.Vector2D[]
		{
			new Evtero.Vector2D(1f, 1f),
			new Evtero.Vector2D(0.9f, 0.9f),
			new Evtero.Vector2D(0.8f, 0.8f),
			new Evtero.Vector2D(0.65f, 0.65f)
		};

		private Evtero.Video.VideoPlayer m_videPlayer;

		private Evtero.Vector2D m_rootScenePosition;

		private SceneObject m_fixedScene;

		protected enum PopupOpened
		{
			Closed,
			Start,
			Finish
		}

		protected delegate void DelayedAction();

		/// <summary>
		/// Element ids looked up in the finish and intro scenes. The win and lose ids default to
		/// the same names, and a subclass can point them elsewhere.
		/// </summary>
		protected class MiniGameResConfig
		{
			public string finalPopupShareCheckbox = "share.checkbox";

			public string finalPopupTotalwin = "totalwin.text";

			public string finalPopupFormula = "formula.text";

			public string finalPopupTotalwinLoseCase = "totalwin.text";

			public string finalPopupFormulaLoseCase = "formula.text";

			public string finalPopupBackButton = "back.button";

			public string backgroundLoadingSprite = "loadingSprite.spr";
		}
	}
}
