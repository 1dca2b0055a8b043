/*
 * Runs a bonus round in which the player shoots UFOs from a field of looping selection videos,
 * with picks sent to the server one at a time. Create and BuildMainScene set up the scenes, the
 * intro movie, looping idle and color animations and, on restore, a replay of earlier picks.
 * OnItemSelected sends a pick or queues it while a response is pending, and OnSelectionResponse
 * plays the result through BuildShowdownVideo, then sends the next queued pick or, once the round
 * is closed, reveals every remaining ship and calls Finish. m_localSelectionsMade, m_extraShipsHit
 * and m_selectionsMapping are shared by these paths to skip ships already revealed and to
 * translate between on-screen and server positions.
 */
using ZALVETIA.Machines.Shared;
using ReelsEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Evtero;
using ZALVETIA.Machines.Minigame;

using Slots.Common.API;

using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Builders;
using Evtero.Utils;
using Evtero.Video;

using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

using Math = System.Math;

namespace ZALVETIA.Machines.Minigame.MiniGame
{
	public class MiniGame3 : MiniGamePlugin
	{
		//paths

		const string SELECTION_PATTERN = "ufo{0}.video";
		/// <summary>
		/// Each pattern takes the 1-based control index, always formatted as i+1, so control 0 maps
		/// to "ufo1color.tween", "ufo1.tween" and the like.
		/// </summary>
		const string UFO_COLOR_ANIMATION_PATTERN = "ufo{0}color.tween";
		const string UFO_FLY_AWAY_ANIMATION_PATTERN = "ufo{0}.tween";
		
		/// <summary>
		/// Each UFO has a shot video and an explosion video that Create chains into a repeating
		/// idle effect while the UFO stays visible.
		/// </summary>
		const string SELECTION_EXTRA_VIDEO1_PATTERN = "ufoshot{0}.video";
		const string SELECTION_EXTRA_VIDEO2_PATTERN = "explosion{0}.video";

		const string TEXT_SELECTED_PATTERN = "ufo{0}selected.text";
		const string TEXT_NOTSELECTED_PATTERN = "ufo{0}.text";
		const string TEXT_FUEL_SELECTED_PATTERN = "ufo{0}fuelselected.textsprite";
		const string TEXT_FUEL_NOTSELECTED_PATTERN = "ufo{0}fuel.textsprite";
		const string TEXT_SHOOTING_PATTERN = "text{0}.textsprite";

		/// <summary>
		/// Total picks allowed, set to 3 in the constructor; UpdateTotalWinText subtracts the picks
		/// made so far from it to get the remaining count.
		/// </summary>
		readonly int					m_totalSelectionsAvailable;
		/// <summary>
		/// Raised by SendSelectionRequest and lowered by OnSelectionResponse; while it is above
		/// zero, new picks are queued instead of sent.
		/// </summary>
		int								m_responsesPending;
		/// <summary>
		/// Picks made while a request is in flight; SendNextQueuedSelection drains them one at a
		/// time after each response.
		/// </summary>
		readonly Queue<int>				m_selectionQueue = new Queue<int>(4);
		readonly List<int>				m_localSelectionsMade;
		/// <summary>
		/// Controls revealed as neighbours of a fuel ship; they are skipped by the queue, the
		/// adjacency search and the final reveal just like real picks.
		/// </summary>
		readonly List<int>				m_extraShipsHit;
		/// <summary>
		/// Set once any response, live or restored, carries zIcons; when still false at round end,
		/// one unpicked ship is chosen at random to show the fuel label.
		/// </summary>
		bool							m_fuelShipHit;

		/// <summary>
		/// Indexed by server position and holding a local control index, or -1 for no remapping;
		/// created lazily in GetAdjacentControls.
		/// </summary>
		List<int>						m_selectionsMapping;

		SceneObject						m_mainSceneContainer;
		SceneObject						m_textInstructions;
		SceneObject						m_textPickShips;
		SceneObject						m_textPickShipOne;
		SceneObject						m_textFuilShip;

		BitmapTextSceneObject			m_textPicksRemaining;
		BitmapTextSceneObject			m_textPicksRemaining2;

		VideoSceneObject				m_videoBig;

		/// <summary>
		/// Chooses which of the three "text{0}.textsprite" instruction texts appears for each
		/// non-fuel showdown.
		/// </summary>
		Random							m_randomInstructions;

		ActionBuilder					m_actionBuilder;
		/// <summary>
		/// Runs the parallel color tweens built in BuildMainScene; Create starts it.
		/// </summary>
		ActionActivator					m_ufosColorActionActvtr;
		/// <summary>
		/// Only assigned on restore with earlier picks, where it replays their showdowns; Start
		/// registers it.
		/// </summary>
		ActionActivator					m_ufosActionActvtr;
		Animation						m_animSelection;

		/// <summary>
		/// UFOs hidden by fly-away actions during the final reveal; they are removed from the scene
		/// and the list is cleared once the whole sequence is done.
		/// </summary>
		readonly List<VideoSceneObject> hidedUfos = new List<VideoSceneObject>();

		/// <summary>
		/// Blinking activators for picks whose request was sent from OnItemSelected, keyed by local
		/// index so OnSelectionResponse can stop the matching one.
		/// </summary>
		Dictionary<int, ActionActivator> m_ufoSelectionActvtrs;

		public MiniGame3(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, Evtero.Content.IContentManager commonContentManager)
			: base(1, 3, gameService, startParams, dispatcher, game, commonContentManager)
		{
			// Capacity 3 matches the three allowed picks; the lists hold local control indices.
			m_localSelectionsMade = new List<int>(3);
			m_extraShipsHit = new List<int>();
			m_totalSelectionsAvailable = 3;
			_currRound = 0;
		}

		/// <summary>
		/// Restored picks are taken from icons only when the first icon differs from the first
		/// value, and then every icon is added in order as a local pick.
		/// </summary>
		protected override void HandleRestore (BonusLevelResponse bonusStartGameMessage)
		{
			// Track all our choices so far
			if (bonusStartGameMessage.icons != null 
				&& bonusStartGameMessage.icons.Count > 0 
				&& (int)bonusStartGameMessage.icons[0] != bonusStartGameMessage.values[0])
			{
				foreach(int selection in bonusStartGameMessage.icons)
				{
					m_localSelectionsMade.Add (selection);
				}

			} 

			// The restored running total is kept even when no earlier picks are taken from the
			// message.
			_totalWin2 = bonusStartGameMessage.amount;
		}

		protected override string GetRoundPath ()
		{
			return _bonusPath + "/round/";
		}

		protected override string GetFinishPath(int forRound, bool isWinning)
		{
			return GetRoundPath() + "win/";
		}

		/// <summary>
		/// Nine is returned for every round, whatever forRound is.
		/// </summary>
		protected override int GetSelectionsAvailable(int forRound)
		{
			return 9;
		}

		protected override string GetSelectionsPattern(int forRound)
		{
			return SELECTION_PATTERN;
		}

		protected override BitmapTextSceneObject GetTotalWinText (SceneObject scene)
		{
			return scene.FindById<BitmapTextSceneObject>("win.text");
		}


		public override void Create ()
		{
            m_actionBuilder = new ActionBuilder();
			m_randomInstructions = new Random();
			base.Create ();

			// The intro movie plays only on a fresh start or on a restore with no picks yet; a
			// restore mid-round skips it and Start plays the music directly.
			if(!_startParams.IsRestored || _startParams.IsRestored && m_localSelectionsMade.Count <= 0)
			{
				m_videoBig = CreateFullScreenVideo(GetRoundPath() + "movie.bik", this._game, _roundContentManager);

				AddStartVideoHandlers(m_videoBig);
				m_videoBig.VideoPlayer.Started += delegate
				{
					this._soundManager.Play("start_bonus",false,false);
					this._soundManager.Play("start_bonus_song",false,false);
				};

				m_videoBig.VideoPlayer.Stopped += IntroEnded;
				m_videoBig.VideoPlayer.Done += IntroEnded;
				this.AddFullScreenVideo(m_videoBig,_rootScene);
			}

			//selection colors animations
			SceneObject mainScene = this._mainScene;

			List<SceneObject> selectionControls = this._selectionControls;

			// This activator is built in BuildMainScene, so that override must already have run by
			// this point, through base.Create.
			m_ufosColorActionActvtr.Start();

			for(int i=0; i<selectionControls.Count; i++)
			{
				var videoUfo = (VideoSceneObject)selectionControls[i];

				videoUfo.Initialize();
				videoUfo.VideoPlayer.Loop = true;

				int currUfoIndex = i+1;

				SetVisibility(mainScene.FindById<SceneObject>(string.Format(TEXT_FUEL_NOTSELECTED_PATTERN,currUfoIndex)),false);
				SetVisibility(mainScene.FindById<SceneObject>(string.Format(TEXT_FUEL_SELECTED_PATTERN,currUfoIndex)),false);

				// The delay staggers the idle effects by index: UFO 1 waits 1500 ms, UFO 5 waits
				// 1000 ms, and UFO 7 waits 1500*2 + 1000*1 = 4000 ms.
				int extraVideoDelay = 1500 * (currUfoIndex % 5) + 1000 * (currUfoIndex / 5);

				VideoSceneObject extraVideo1 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO1_PATTERN,currUfoIndex));
				VideoSceneObject extraVideo2 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO2_PATTERN,currUfoIndex));

				SetVisibility(extraVideo1,false);
				SetVisibility(extraVideo2,false);

				extraVideo1.VideoPlayer.Loop = false;
				extraVideo2.VideoPlayer.Loop = false;

				extraVideo1.VideoPlayer.Started += () => 
				{
					SetVisibility(extraVideo1,true);
				};
				// When the shot video ends, the explosion video starts and the shot is hidden; the
				// IsDisposed check stops callbacks from touching a torn-down minigame.
				extraVideo1.VideoPlayer.Done +=  () => 
				{
					if(IsDisposed) return;
					extraVideo2.VideoPlayer.Start(0);
					SetVisibility(extraVideo1,false);
				};

				extraVideo2.VideoPlayer.Started += ()=>
				{
					SetVisibility(extraVideo2,true);
				};
				// After the explosion, the chain is rescheduled only while the UFO is visible;
				// once it has been shot or has flown away, both videos are deactivated and
				// removed, which ends the loop.
				extraVideo2.VideoPlayer.Done += () => 
				{
					if(IsDisposed) return;


					if(videoUfo.Visible)
					{
						BuildDelayedAction(delegate
						{
							if(!extraVideo1.IsDisposed)
								extraVideo1.VideoPlayer.Start(0);
						},extraVideoDelay);
					}else
					{
						extraVideo1.Active = false;
						extraVideo2.Active = false;
						RemoveFromMainScene(extraVideo1);
						RemoveFromMainScene(extraVideo2);
					}
				};

				// This first delayed start begins the chain for each UFO; later rounds are
				// scheduled by the explosion video's Done handler.
				BuildDelayedAction(delegate
				{
					if(!extraVideo1.IsDisposed)
						extraVideo1.VideoPlayer.Start(0);
				},extraVideoDelay);

			}

			//if restored after bonus has been started before
			int lastSelectionIndex = this.m_localSelectionsMade.Count;
			// On restore with earlier picks, each prior showdown is rebuilt and played at once,
			// with controls disabled until all of them finish.
			if (lastSelectionIndex > 0) 
			{
				BonusLevelResponse msg = this._bonusStartGameMessage;
				EnableControls(false);

				//check if player selected fuel ship
				bool isFuelShip = (msg.zIcons != null && msg.zIcons.Count > 0);
				
				//player already got his chance on fuel ship
				m_fuelShipHit |= isFuelShip;
				
				int fuelShipVideoSelection = -1;
				
				//check which video he wants
				if(isFuelShip)
				{
					Random r = new Random();
					// The fuel-ship neighbours are attached to one prior pick chosen at random
					// from 0 to lastSelectionIndex-1, as the restore message does not say which
					// pick it was.
					fuelShipVideoSelection = r.Next(0,lastSelectionIndex);
				}

				List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>(lastSelectionIndex);
				for(int selection = 0; selection < lastSelectionIndex; selection++)
				{
					actions.Add(BuildShowdownVideo(((int)msg.icons[selection]),msg.values[selection],selection == fuelShipVideoSelection ? msg.zIcons : null, mainScene));
				}
				// All replayed showdowns run in parallel, and the activator is registered in
				// Start.
				AbstractIntervalAction cumulative = new ParallelInterval(actions);
				cumulative.Done += ()=>
				{
					EnableControls(true);
				};
				m_ufosActionActvtr = new ActionActivator(this._game.FramePulse,cumulative);
			}

			// The first animation of selection.tween is the blink OnItemSelected plays on a picked
			// UFO until its response arrives.
			m_animSelection = _roundContentManager.Load<Animation[]>(GetRoundPath() + "selection.tween")[0];

		}

		private void IntroEnded ()
		{
			SetVisibility (m_videoBig, false);
			RemoveFromMainScene (m_videoBig);
			_soundManager.Stop ("start_bonus");
			_soundManager.Stop ("start_bonus_song");
			_soundManager.Play ("bg_music", true, false);
		}

		protected override SceneObject BuildStartScene()
		{
			SceneObject sceneRoot = base.BuildStartScene();
			// Shows the allowed pick count, 3, on the start screen.
			sceneRoot.FindById<BitmapTextSceneObject>("number.text").TextRenderer.Text = Convert.ToString(m_totalSelectionsAvailable);
			return sceneRoot;
		}

		protected override SceneObject CenterScene (SceneObject scene)
		{
			// On iPad the scene is centered here and its slot coordinates adjusted, instead of
			// using the base centering.
			if(Utils.IsIPad)
			{
				Utils.CenterScene(scene, _game);
				Utils.FixSlotCoordinateSystemPosition(scene);
				return scene;
			}else
			{
				return base.CenterScene (scene);
			}
		}

		protected override bool ShowStartUpScreen()
		{
			// The start-up screen is shown unless the game was restored with picks already made.
			return !_startParams.IsRestored || (_startParams.IsRestored && !(m_localSelectionsMade.Count > 0));
		}

		protected override SceneObject BuildMainScene()
		{
			SceneObject sceneRoot = base.BuildMainScene();
			SceneObject container = sceneRoot.FindById<SceneObject>("container");
			m_mainSceneContainer = container;

			m_textPicksRemaining = sceneRoot.FindById<BitmapTextSceneObject>("text.text");
			m_textPicksRemaining2 = sceneRoot.FindById<BitmapTextSceneObject>("ufopicks.text");

			m_textPickShips = sceneRoot.FindById<SceneObject>("text.textsprite");
			m_textPickShipOne = sceneRoot.FindById<SceneObject>("pickship.textsprite");

			m_textFuilShip = sceneRoot.FindById<SceneObject>("fuilship.textsprite");


			// All three shooting instruction texts start hidden; BuildShowdownVideo reveals one
			// per showdown.
			for(int i=3; i>0; i--)
			{
				SetVisibility(sceneRoot.FindById<SceneObject>(string.Format(TEXT_SHOOTING_PATTERN,i)),false);
			}

			//selection colors animations
			SlotsGame game = this._game;

			Evtero.Content.IContentManager roundCntMgr = this._roundContentManager;

			ActionBuilder ab = m_actionBuilder;

			string currentFolder = GetRoundPath();

			// Loop through each of the Selections and Bind our Colour Action to it
			// Bind the SelectionAction to it so once the selection was made the Action can be cancelled.
			List<SceneObject> selections = this._selectionControls;
			int count = selections.Count;
			// Controls whose color tween is missing are skipped, so the parallel action may cover
			// fewer than all controls.
			List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>(count - 1);
			for(int i=0; i<count; i++)
			{
				Animation[] anims = roundCntMgr.Load<Animation[]>(currentFolder + string.Format(UFO_COLOR_ANIMATION_PATTERN,i+1));
				if(anims != null)
					actions.Add(Utils.BuildAction(selections[i],anims[0],ab,game));
			}

			// The color activator is created but not started here; Create starts it after base
			// setup.
			m_ufosColorActionActvtr = new ActionActivator(game.FramePulse, new ParallelInterval(actions));

			// Selections start disabled; they are enabled by code outside this class or, on
			// restore, when the replay finishes.
			EnableControls(false);
            
            return sceneRoot;
		}

		public override void Start()
		{
			// Each UFO's looping idle video is started from frame 0.
			foreach(SceneObject ufoScene in this._selectionControls)
			{
				ufoScene.As<VideoSceneObject>().VideoPlayer.Start(0);
			}

			// This activator is null unless a restore replay was built in Create.
			this.AddActivator(m_ufosActionActvtr, true);

			//dirty 
			if(m_videoBig != null)
				m_videoBig.VideoPlayer.Start(0);
			else if(this._startParams.IsRestored)
			{
				//sound managment
				this._soundManager.Play("bg_music",true,false);
				this._soundManager.Play("start_bonus",false,false);
			}
		}

		protected override bool AreSelectionsButtons()
		{
			return false;
		}

		/// <summary>
		/// Touch is disabled on the picked UFO at once so it cannot be chosen twice; the pick is
		/// sent right away only when nothing is queued or pending.
		/// </summary>
		protected override void OnItemSelected(int selection)
		{
			if(!this._sceneControlsEnabled) return;

			Log.Debug("OnItemSelected: selection=" + selection + (_cheatOnNextSelection ? " (cheating)" : ""));

			this._selectionControls [selection].IsTouchable = false;

			if (m_selectionQueue.Count <= 0 && m_responsesPending <= 0)
			{
				SendSelectionRequest(selection);

				if(m_ufoSelectionActvtrs == null) m_ufoSelectionActvtrs = new Dictionary<int, ActionActivator>(3);

				AbstractIntervalAction action = m_actionBuilder.BuildAction(this._selectionControls[selection],m_animSelection);
				// The blink is wrapped in a RepeatInterval and kept in m_ufoSelectionActvtrs, so
				// that OnSelectionResponse can stop it for this index.
				AbstractIntervalAction actionInterval = new RepeatInterval(action, 0);

				ActionActivator actv = new ActionActivator(this._game.FramePulse, actionInterval);
				m_ufoSelectionActvtrs.Add(selection,actv);
				actv.Start ();

				this._soundManager.Play("item",false,false);
			} 
			else
			{
				// Queued picks get no blink; they are sent later by SendNextQueuedSelection.
				m_selectionQueue.Enqueue(selection);
			}
		}

		private void SendNextQueuedSelection()
		{
			if (m_selectionQueue.Count > 0 && m_responsesPending <= 0 && !IsDisposed)
			{
				// Dequeued picks already made, or already revealed as fuel-ship neighbours, are
				// discarded; if the queue runs dry first, int.MinValue marks that nothing is to be
				// sent.
				int selection = m_selectionQueue.Dequeue();
				//User may attempt to choose a option that they now already seen the item on the UI is taking there focus fpr the oversell
				while(this.m_localSelectionsMade.Contains(selection) || m_extraShipsHit.Contains(selection))
				{
					if(m_selectionQueue.Count > 0)
						selection = m_selectionQueue.Dequeue();
					else
					{
						selection = int.MinValue;
						break;
					}
				}
                if (selection != int.MinValue)
                {

                    SendSelectionRequest(selection);
                }
			}
		}

		/// <summary>
		/// Translates an on-screen index for the server by reading the mapping entry at that index;
		/// with no mapping, or an entry of -1, the index is returned unchanged.
		/// </summary>
		private int GetCorrectServerSelection(int localSelection)
		{
			int serverSelection;
			if(m_selectionsMapping != null && (serverSelection = m_selectionsMapping[localSelection]) >= 0)
			{
				return serverSelection;
			}
			else
			{
				return localSelection;
			}
		}

		/// <summary>
		/// Finds the control whose mapping entry holds this server position and returns that
		/// control's index, or returns the server position unchanged when there is no match or no
		/// mapping.
		/// </summary>
		private int GetCorrectLocalSelection(int serverSelection)
		{
			int localSelection;
			if(m_selectionsMapping != null)
			{
				if((localSelection = m_selectionsMapping.IndexOf(serverSelection)) >= 0)
				{
					return localSelection;
				}
			}
			return serverSelection;
		}

		/// <summary>
		/// Matches the server's fuel-ship neighbours to the nearest visible unpicked controls
		/// around the chosen one, and records where the two differ in m_selectionsMapping.
		/// </summary>
		private List<int> GetAdjacentControls(int refCntrlIndex, List<Icon> zIconsAdjacentInServerSense)
		{
			List<SceneObject> controls = this._selectionControls;
			
			if(m_selectionsMapping == null)
			{
				// Every entry starts at -1, meaning no remapping.
				m_selectionsMapping = new List<int>(controls.Count);
				for(int i=0; i<controls.Count; i++)
				{
					m_selectionsMapping.Add(-1);
				}
			}
			
			int adjacentCount = zIconsAdjacentInServerSense.Count;
			Vector2D refCntrlPos = controls[refCntrlIndex].TransformModel.Position;
			List<DistanceToObj> distances = new List<DistanceToObj>(controls.Count - m_localSelectionsMade.Count);
			for(int i=0; i<controls.Count; i++)
			{
				SceneObject control = controls[i];
				// Candidates must be visible, not picked, not already hit and not the reference
				// control itself.
				if(control.Visible
					&& !m_localSelectionsMade.Contains(i) && !m_extraShipsHit.Contains(i)
					&& i != refCntrlIndex)
				{
					Vector2D c = control.TransformModel.Position - refCntrlPos;
					DistanceToObj d = new DistanceToObj
					{
						index	 = i,
						distance = Vector2D.Length(ref c)
					};
					distances.Add(d);
				}
			}
			// Sorted by ascending distance from the reference control, so the closest come first.
			distances.Sort(delegate(DistanceToObj d1, DistanceToObj d2)
			{
				if(d1.distance < d2.distance) return -1;
				else if(d1.distance > d2.distance) return  1;
				else return 0;
			});
			List<int> adjacentControls = new List<int>(adjacentCount);
			// The i-th nearest control is paired with the i-th zIcon; for example, with zIcon
			// positions [3,5] and nearest controls 5 and 3, mapping[3]=5 and mapping[5]=3.
			for(int i=0; i<adjacentCount && i < distances.Count; i++)
			{
				int index = distances[i].index;
				int serverSelection = zIconsAdjacentInServerSense[i].position;
				adjacentControls.Add(index);
				if(index != serverSelection)
				{
					m_selectionsMapping[serverSelection] = index;
				}
			}
			return adjacentControls;
		}

		private void SendSelectionRequest(int selection)
		{
			// The count is raised before sending so that picks arriving meanwhile are queued.
			this.m_responsesPending++;
			base.SendSelectionRequest(this.GetCorrectServerSelection(selection));
		}



		#region override SelectionResponseHandler
		protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
		{
			m_responsesPending--;

			// The local index is recomputed from the server's userSelection through the mapping,
			// replacing the value passed in.
			localSelection = GetCorrectLocalSelection(response.userSelection);

			//store local selection
			this.m_localSelectionsMade.Add(localSelection);

			// When the server position differs from the local index, touch is restored on that
			// control.
			if(response.userSelection != localSelection) 
			{
				this._selectionControls[localSelection].IsTouchable = true;
			}

			double win = response.levelAmount;

			//check if player selected fuel ship
			bool isFuelShip = (response.zIcons != null && response.zIcons.Count > 0);
			// Any response with zIcons counts as a fuel-ship hit; the flag stays set for the rest
			// of the round.
			m_fuelShipHit |= isFuelShip;

			//is round finished
			bool isFinished = response.bonusState == null || response.bonusState.ToUpperInvariant().Equals("CLOSED");

			SceneObject mainScene = this._mainScene;

            // Do the video animation swap and award our amount.
            _totalWin2 = response.amount;
			// The running total is updated before the showdown is built, so UpdateTotalWinText
			// shows the new amount once the explosion ends.
			AbstractIntervalAction choosen = BuildShowdownVideo(localSelection,win,response.zIcons,mainScene);

			//Stop blinking for choosen ufo
			if(m_ufoSelectionActvtrs.ContainsKey(localSelection))
			{
				// The blink is stopped and its entry removed so the activator stops running.
				ActionActivator actv = m_ufoSelectionActvtrs[localSelection];
				m_ufoSelectionActvtrs.Remove(localSelection);
				if(actv != null)
					actv.Stop();
			}

			AbstractIntervalAction action;
			// A missing bonusState or "CLOSED" in any letter case ends the round: controls are
			// disabled and the remaining ships are revealed one after another.
			if(isFinished)
			{
				EnableControls(false);

				List<SceneObject> selections = this._selectionControls;
				int count = selections.Count;
				
				Evtero.Content.IContentManager roundCntMgr = this._roundContentManager;
				
				SetVisibility (m_textPicksRemaining,false);
				
				SetVisibility(m_textPickShipOne ?? m_textPickShips,false);
				
				ActionBuilder ac = m_actionBuilder;
				
				// Build a list of remaining selections (not including the one already played)
				List<int> notSelected = new List<int>(count - 3);
                
                // Ships that were neither picked nor hit are the ones still to reveal.
                for(int i=0; i<count; i++)
                {
                    // Add every ship that was neither picked nor hit by a fuel ship
					if(!m_localSelectionsMade.Contains(i) && !m_extraShipsHit.Contains(i))
                    {
                        notSelected.Add(i);
                    }
                }
                
                // If no fuel ship was hit during the bonus game, pick a random remaining ship to reveal as the fuel ship
				int fuelShipIndex = -1;
				if(!m_fuelShipHit)
				{
					Random rnd = new Random();
					// A ship to receive the fuel label is picked at random from the unrevealed
					// ones.
					fuelShipIndex = notSelected[rnd.Next(0, notSelected.Count)];
				}
                
				// Create a collection of selections that will animate after we create the showdown animation.
				List<AbstractIntervalAction> finalActions = new List<AbstractIntervalAction>(notSelected.Count + 1);
				// The sequence starts with the current showdown, then one fly-away and a 100 ms
				// pause for each unrevealed ship.
				finalActions.Add(choosen);

				foreach(int notSelectedIndex in notSelected)
				{
					//Prepare actions for for each ships
					var selCntrl = selections[notSelectedIndex];
					VideoSceneObject videoUfo = (VideoSceneObject)selCntrl;

					VideoSceneObject extraVideo1 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO1_PATTERN,notSelectedIndex +1));
					VideoSceneObject extraVideo2 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO2_PATTERN,notSelectedIndex +1));

					Animation animFlyAway = roundCntMgr.Load<Animation[]>(GetRoundPath() + string.Format(UFO_FLY_AWAY_ANIMATION_PATTERN,(notSelectedIndex+1)))[0];

					AbstractIntervalAction actionFly = Utils.BuildAction(selCntrl, animFlyAway, ac,this._game);

					BitmapTextSceneObject text = (BitmapTextSceneObject)mainScene.FindById(string.Format(TEXT_NOTSELECTED_PATTERN,(notSelectedIndex+1)));
					// The prize for an unpicked ship is read from response.icons by the server
					// position mapped from its on-screen index.
					long amount = response.icons[GetCorrectServerSelection(notSelectedIndex)];
					// The loop index is copied so that each Beginning handler compares its own
					// ship with fuelShipIndex.
					int indexLoc = notSelectedIndex;

					// When a ship starts flying away, its idle videos are removed and its prize
					// text is filled; the fuel label appears only on the randomly chosen ship.
					actionFly.Beginning += delegate
					{

						extraVideo1.Active = false;
						extraVideo2.Active = false;
						videoUfo.VideoPlayer.Stop();
						this._soundManager.Play("dimmed_ships",false,false);
						SetVisibility(extraVideo1,false);
						SetVisibility(extraVideo2,false);
						RemoveFromMainScene(extraVideo1);
						RemoveFromMainScene(extraVideo2);

						text.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(amount);

						if(indexLoc == fuelShipIndex)
						{
							SetVisibility(mainScene.FindById<SceneObject>(string.Format(TEXT_FUEL_NOTSELECTED_PATTERN,indexLoc+1)),true);
						}

					};
					// Hidden UFOs are collected and removed only after the whole sequence ends.
					actionFly.Done += delegate
					{
						SetVisibility(videoUfo,false);
						hidedUfos.Add(videoUfo);
					};
					finalActions.Add(actionFly);
					finalActions.Add(new EmptyIntervalAction(100));
                    
                }

                //We have our actions for the details of the showdown sequence, now create a sequence action and assign the 'Done()' action to it.
				//which will finish the round off and end.
				action = new SequenceInterval(finalActions);

				// After every reveal, the collected UFOs are removed and the round finishes with
				// the server's totalWin and totalbet after a 1500 ms delay.
				action.Done += delegate
				{
					foreach (var ufo in hidedUfos)
					{
						RemoveFromMainScene(ufo);
					}
					hidedUfos.Clear();
					Finish(new FinishResult((double)response.totalWin,response.totalbet,true,false),1500);
				};
			} else 
			{
				// Mid-round, only the showdown plays, and the totals and pick count are refreshed
				// when it ends.
				action = choosen;

				choosen.Done += UpdateTotalWinText;

				_cheatOnNextSelection = false;

				// Called after the response is counted, so m_responsesPending is back to zero and
				// the next queued pick can go out.
				SendNextQueuedSelection();
			}

			// Each response's action is run on the game frame pulse through its own activator.
			AddActivator(new ActionActivator(this._game.FramePulse,action), true);
		}
		#endregion

		/// <summary>
		/// Builds the explosion sequence for one pick; the UFO is hidden and deactivated at build
		/// time, and for a fuel ship its neighbours are chosen and recorded in m_extraShipsHit
		/// here, before anything plays.
		/// </summary>
		AbstractIntervalAction BuildShowdownVideo (int selection, double userWin, List<Icon> zIcons, SceneObject mainScene)
		{
			SlotsGame game = this._game;

			SceneObject parentSceneObject = this.m_mainSceneContainer;

			List<SceneObject> selections = this._selectionControls;
			SceneObject selectionCntrl = selections[selection];

			string currentFolder = this.GetRoundPath();

			if(m_textInstructions != null)
				SetVisibility(m_textInstructions,false);

			bool fuelship = (zIcons != null && zIcons.Count > 0);
			// A fuel-ship pick shows the fuel text when that element exists; otherwise one of
			// text1 to text3 is chosen, since Next(1, 4) returns 1, 2 or 3.
			m_textInstructions = (fuelship && m_textFuilShip != null) ? m_textFuilShip : mainScene.FindById<SceneObject> (string.Format(TEXT_SHOOTING_PATTERN, m_randomInstructions.Next (1, 4)));

			var selectedText = (BitmapTextSceneObject)mainScene.FindById(string.Format(TEXT_SELECTED_PATTERN,(selection+1)));
			SetVisibility(selectedText, false);
			// The win text is filled now but stays hidden until the explosion video is done.
			selectedText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(userWin);

			//ExplosionVideo that we need to display in the UFO
			VideoSceneObject explosionVideo = this.CreateExplosionVideo (currentFolder+(fuelship ? "ufo_explosion_fuel.bik" : "ufo_explosion.bik"), selectionCntrl, game);
			parentSceneObject.AddChild (explosionVideo);
			
			//Main sequence for the animation
			//Swap our Videos for our Video and play said Video
			//Hide the Previous Video
			//Play/Resume our ExplosionVideo 
			
			
			//Hide the selected item
			SetVisibility(selectionCntrl, false);
			// The control is deactivated as well as hidden, so it no longer takes part in the
			// scene while the explosion plays.
			selectionCntrl.Active = false;

			VideoSceneObject extraVideo1 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO1_PATTERN,(selection+1)));
			VideoSceneObject extraVideo2 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO2_PATTERN,(selection+1)));

			//Play our Explosion Video.
			AbstractIntervalAction actionExplosionVideo = new VideoAction(explosionVideo.VideoPlayer);

            // Once the exposion video begins stop displaying the ufo.
			actionExplosionVideo.Beginning += delegate
			{

				extraVideo1.Active = false;
				extraVideo2.Active = false;
				SetVisibility(m_textPicksRemaining, false);
				SetVisibility(m_textPickShips, false);

				// The instruction text shown for this showdown stays visible until the explosion
				// ends.
				SetVisibility(m_textInstructions, true);

				RemoveFromMainScene(selectionCntrl);
                SetVisibility(m_textPicksRemaining, false);
                
                // Hide the UFO and Extra Videos for the selection
				SetVisibility(extraVideo1,false);
				SetVisibility(selectionCntrl,false);
				SetVisibility(extraVideo2,false);
				RemoveFromMainScene(extraVideo1);
				RemoveFromMainScene(extraVideo2);

				//Sound managmener
				_soundManager.Play(fuelship ? "fuel_ship_win" : "ship_win",false,false);
			};
            
            // once the explosion video is done display the text with item won and remove the explosion video and update the Update Winnings Text
			actionExplosionVideo.Done += delegate
			{
				//Display our win Amount.
				
				SetVisibility(selectedText,true);
				// The explosion video is used once, so it is removed after playing.
				SetVisibility(explosionVideo, false);
				RemoveFromMainScene(explosionVideo);

                UpdateTotalWinText();
				SetVisibility (m_textInstructions,false);

				//Display fuel ship
				if(fuelship)
				{
					SetVisibility(mainScene.FindById<SceneObject>(string.Format(TEXT_FUEL_SELECTED_PATTERN,selection+1)),true);
				}
			};
			
			// Fuel-ship picks also blow up nearby ships, whose prizes come from zIcons.
			if(fuelship)
			{
				// Fuel ship bonus is here
				// get static adjacent UFOs and display instantly
				List<int> adjacentUFOs = this.GetAdjacentControls(selection, zIcons);
				// The neighbours come back in nearest-first order, paired with zIcons by index.
				List<AbstractIntervalAction> extraVideosActions = new List<AbstractIntervalAction>(adjacentUFOs.Count);

				// The loop stops at whichever list is shorter, so extra zIcons without a free
				// nearby ship are ignored.
				for(int i=0; i<zIcons.Count && i < adjacentUFOs.Count; i++)
				{
					Icon zIcon = zIcons[i];
					int zSelection = adjacentUFOs[i];

					double zWin = zIcon.value;

					SceneObject zSelectionControl = selections[zSelection];
					VideoSceneObject zVideoUfo = CreateExplosionVideo(currentFolder+"ufo_explosion.bik", zSelectionControl, game);
					BitmapTextSceneObject zSelectedText = (BitmapTextSceneObject)mainScene.FindById(string.Format(TEXT_SELECTED_PATTERN,(zSelection+1)));

					parentSceneObject.AddChild (zVideoUfo);

					VideoSceneObject zExtraVideo1 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO1_PATTERN,(zSelection+1)));
					VideoSceneObject zExtraVideo2 = mainScene.FindById<VideoSceneObject>(string.Format(SELECTION_EXTRA_VIDEO2_PATTERN,(zSelection+1)));

					//Play the Explosion Video for the adjacent ship.
					AbstractIntervalAction actionExtraExplosionVideo = new VideoAction(zVideoUfo.VideoPlayer);

					actionExtraExplosionVideo.Beginning += delegate
					{
						
						zExtraVideo1.Active = false;
						zExtraVideo2.Active = false;
						SetVisibility(zSelectionControl,false);
						
						// Hide the UFO and Extra Videos for the selection
						SetVisibility(zExtraVideo1,false);
						SetVisibility(zExtraVideo2,false);
						RemoveFromMainScene(zExtraVideo1);
						RemoveFromMainScene(zExtraVideo2);

					};
					
					actionExtraExplosionVideo.Done += delegate
					{
						//Display our win Amount.
						
						SetVisibility(zVideoUfo, false);
						RemoveFromMainScene(zVideoUfo);

						zSelectedText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(zWin);

					};

					extraVideosActions.Add(actionExtraExplosionVideo);

					// Recording the neighbour as hit keeps it out of later queued picks and out of
					// the final reveal.
					this.m_extraShipsHit.Add(zSelection);
				}

				AbstractIntervalAction extraVideos = new ParallelInterval(extraVideosActions);
				
				//Finally define our Actions.
				//Play the main explosion, then the adjacent ship explosions, then a short pause.
				actionExplosionVideo = new SequenceInterval(actionExplosionVideo, extraVideos, new EmptyIntervalAction(100));
			}

			return actionExplosionVideo;
		}

		/// <summary>
		/// Creates the explosion video.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="refSceneObj">Reference scene object, explosion video must be in center of this scene object.</param>
		/// <param name="game">Game.</param>
		private VideoSceneObject CreateExplosionVideo (string name, SceneObject refSceneObj, SlotsGame game)
		{
			VideoSceneObject video = new VideoSceneObject(game, this._roundContentManager);
			video.VideoName = name;
			video.Initialize();
			video.DrawOrder = refSceneObj.DrawOrder;
			// Center it on the UFO.
			video.TransformModel.Position = new Vector2D(refSceneObj.TransformModel.Position.X + refSceneObj.Size.Width / 2f,
			                                             refSceneObj.TransformModel.Position.Y + refSceneObj.Size.Height / 2f);
			// The origin is the frame center, so the video is centered on the UFO; for a UFO at
			// (100,200) sized 80x60, the position is (140,230).
			video.TransformModel.Origin = new Vector2D((int)video.VideoPlayer.VideoDescription.FrameWidth/2f,(int)video.VideoPlayer.VideoDescription.FrameHeight/2f);

			video.VideoPlayer.Loop = false;
			return video;
		}

		protected override void FillFinishScreenTotalWin (FinishResult result, BitmapTextSceneObject textWin)
		{
			// Shows the total win with a dollar sign and comma grouping.
			textWin.TextRenderer.Text = "$" + StringFormater.StringSeparatedByCommaFromNumber(result.totalWin);
		}

		protected override void FillFininshScreenFormula (FinishResult result, BitmapTextSceneObject textFormula)
		{
			// The formula is written only for a nonzero bet, so the division is never by zero; a
			// win of 500 on a bet of 25 gives "20 x 25 = $500".
			if(Math.Abs(result.initialBet) > 0d)
			{
				textFormula.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(result.totalWin/result.initialBet) + " x " + StringFormater.StringSeparatedByCommaFromNumber(result.initialBet) + " = $" + StringFormater.StringSeparatedByCommaFromNumber(result.totalWin);
			}
		}

		#region Win texts

		/// <summary>
		/// After the base refresh, the remaining picks are 3 minus the picks made, which decides
		/// which pick prompt is shown.
		/// </summary>
		protected override void UpdateTotalWinText()
		{
			base.UpdateTotalWinText();
			int picksRemaining = this.m_totalSelectionsAvailable - this.m_localSelectionsMade.Count;
			// Without a separate single-ship element, one prompt serves every remaining count;
			// with it, the plural prompt covers two or more picks and the single one exactly one.
			if(this.m_textPickShipOne == null)	//OGM-3193 using single text element with single line and pluralized tenpleates for Pick N Ship text
			{
				if(picksRemaining > 0)
				{
					SetVisibility(m_textPickShips, true);
					UpdateSetInfo(picksRemaining);
				}
				else
				{
					this.ResetInfo();
					SetVisibility(m_textPickShips, false);
				}
			}
			else
			{
				if(picksRemaining > 1)
				{
					SetVisibility(m_textPickShips, true);
					UpdateSetInfo(picksRemaining);
				}
				else if(picksRemaining > 0)
				{
					SetVisibility(m_textPickShipOne, true);
					UpdateSetInfo(picksRemaining);
				}
				else
				{
					this.ResetInfo();
					SetVisibility(m_textPickShipOne, false);
				}
			}
		}

		/// <summary>
		/// Sets the secondary counter to "0" and hides the main counter once no picks remain.
		/// </summary>
		private void ResetInfo()
		{
			this.m_textPicksRemaining2.TextRenderer.Text = "0";
			SetVisibility(m_textPicksRemaining, false);
		}

		/// <summary>
		/// Shows the remaining count in both counter texts.
		/// </summary>
		private void UpdateSetInfo(int picksRemaining)
		{
			SetVisibility(m_textPicksRemaining, true);
			this.m_textPicksRemaining.TextRenderer.Text = Convert.ToString(picksRemaining);
			this.m_textPicksRemaining2.TextRenderer.Text = Convert.ToString(picksRemaining);
		}

		#endregion

		/// <summary>
		/// Pairs a control index with its distance from the reference UFO, for sorting in
		/// GetAdjacentControls.
		/// </summary>
		private struct DistanceToObj
		{
			public int index;
			public float distance;
		}
	}
}
