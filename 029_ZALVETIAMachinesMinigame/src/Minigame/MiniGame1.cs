/*
 * A five-round pick-one bonus game on top of MiniGamePlugin: each round wires numbered buttons,
 * blinks their items until one is pressed, then plays showdown animations for the server response.
 * It then either finishes or moves on to a freshly built round. Create replays a stored response
 * when the start message has a positive levelAmount, and otherwise starts highlighting after a
 * delay. The highlight activator is shared state: FillSelectionControls creates it, the first
 * press or OnItemSelected ends and nulls it, and each delayed start checks for disposal and null.
 * GotoNextRound swaps in a new scene and sound manager, animates between them, then disposes the
 * old ones.
 */
using System;
using System.Collections.Generic;

using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.API.Model.Machine;
using Slots.Common.API.Model;
using Slots.Common;
using Slots.Common.Screen;

using Evtero;
using Evtero.Content;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Components;
using Evtero.Utils;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Input;

using static ZALVETIA.Machines.Shared.Utils;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Sound;


namespace ZALVETIA.Machines.Minigame.MiniGame
{
	public class MiniGame1 : MiniGamePlugin
	{
		private ActionActivator m_selectionHighlightActvtr;
		private ActionActivator m_actionActivatorWinPopup;


		public MiniGame1(IGameService gameService,
		                 MinigameStartParams startParams,
		                 IDispatcher dispatcher,
		                 SlotsGame game,
		                 IContentManager commonContentManager)
			: base(1, 1, gameService, startParams, dispatcher, game, commonContentManager)
		{		
		}
		

		private int GetRoundsCount()
		{
			return 5;
		}
		

		/// <summary>
		/// Round 1 offers 7 choices, round 5 offers 4 and every other round 5; these counts drive
		/// the loop in FillSelectionControls, so the round scene must contain btn0..btnN-1 and
		/// item0..itemN-1.
		/// </summary>
		protected override int GetSelectionsAvailable(int forRound)
		{
			switch (forRound)
			{
			case 1: return 7;
			case 5: return 4;
			default: return 5;
			}
		}

		
		/// <summary>
		/// The pattern is the same for every round; index 3 formats to "btn3".
		/// </summary>
		protected override string GetSelectionsPattern(int forRound)
		{
			return "btn{0}";
		}

		
		public override void Create()
		{
			base.Create();

			if (_bonusStartGameMessage != null)
			{
				if (_bonusStartGameMessage.levelAmount > 0)
				{
					OnSelectionResponse(_bonusStartGameMessage, _bonusStartGameMessage.userSelection);
				}
				else
				{
					// The callback runs 500 ms later, so it rechecks IsDisposed and the activator,
					// which a button press may already have ended and nulled.
					BuildDelayedAction(new DelayedAction(() =>
					{
						if (!IsDisposed)
						{
							if (m_selectionHighlightActvtr != null)
							{
								m_selectionHighlightActvtr.Start();
							}
						}
					}), 500);
				}
			}
		}


		public override void Destroy()
		{
			// The jackpot popup animations repeat without end, so they are stopped here before
			// base teardown; nulling stops a second Destroy from stopping them again.
			if (m_actionActivatorWinPopup != null)
			{
				m_actionActivatorWinPopup.Stop();
				m_actionActivatorWinPopup = null;
			}
		
			base.Destroy();
		}
		

		private void GotoNextRound()
		{
			// increment round
			_currRound++;
			Log.Debug("GotoNextRound: curr round = " + _currRound);

			// if all rounds played
			if (_currRound > GetRoundsCount())
			{
				Log.Debug("   oops.. all rounds played");
				Finish(null, 2000);
			}
			else
			{
				// prepare
				var prevContentMngr = _roundContentManager;
				var prevScene = _mainScene;
				var size = prevScene.FindById<SceneObject>("container").Size;
				_rootScene.Size = size;
				var scene = BuildMainScene();
				_mainScene = scene;			
				// The new scene is drawn one level below the old one, so the old scene stays on
				// top while the first phase plays.
				scene.DrawOrder = prevScene.DrawOrder - 1;
				_rootScene.AddChild(scene);

				var soundMngrPrev = _soundManager;
				// Each round loads its own sound folder from the common package, e.g. round 3 uses
				// "bonus/round3".
				_soundManager = BaseSoundManager.Manager(_game, StateType.Bonus, new PackageInfo(this.GetPackageName() + "_common.zip", "bonus/" + "round" + _currRound));

				// disable controls while loading
				EnableControls(false);

				// update win
				UpdateTotalWinText();

				// animate
				var sceneSize = size;
				// Half the diagonal of the container: for an 800x480 size, sqrt(400² + 240²) ≈
				// 466.5, the start of the first phase and the end of the second.
				float maxScaleFactor = (float)Math.Sqrt(Math.Pow(sceneSize.Width * 0.5, 2) + Math.Pow(sceneSize.Height * 0.5, 2));

				var iai1 = new InterpolateIntervalAction<float>()
					.WithParameters(600, maxScaleFactor, 4f, MathHelper.LinearInterpolation);
				iai1.TimeFunction = t => (float)Math.Sqrt(t);
				// Old music stops and its manager is disposed as soon as the first phase begins.
				iai1.Beginning += () => { soundMngrPrev.Stop("bg_music"); soundMngrPrev.Dispose(); };
				iai1.Done += () =>
				{
					// Removal and content unloading wait until the first phase is done, so the old
					// scene's assets stay loaded while it is still being shown.
					_rootScene.RemoveChild(prevScene, ComponentRemoveMode.DetachAndDispose);
					prevScene.Dispose();

					// unload unnecessary content
					prevContentMngr.UnLoad();
					prevContentMngr.Dispose();
				};
				
				var iai2 = new InterpolateIntervalAction<float>()
					.WithParameters(600, 4f, maxScaleFactor, MathHelper.LinearInterpolation);
				iai2.TimeFunction = t => t * t;
				iai2.Done += () =>
				{
					// Music and controls come back only after both phases, so no selection can be
					// made mid-transition.
					_soundManager.Play("bg_music", true);
					EnableControls(true);
	
					// start hightlighting
					if (_currRound > 1)
					{
						BuildDelayedAction(new DelayedAction(() =>
						{
							if (!IsDisposed)
							{
								if (m_selectionHighlightActvtr != null)
								{
									m_selectionHighlightActvtr.Start();
								}
							}
						}), 300);
					}
				};
	
				// An 800 ms pause lets the showdown stay visible; the whole sequence lasts 800 +
				// 600 + 600 = 2000 ms.
				var eia = new EmptyIntervalAction(0) { DurationInMilliseconds = 800 };
				AddActivator(new ActionActivator(_game.FramePulse, new SequenceInterval(eia, iai1, iai2)));
			}
		}

		
		protected override SceneObject CenterScene(SceneObject scene)
		{
			// At a coordinate width of 480 the scene is used as is, without centering.
			return CoordinateSystem.Width == 480 ? scene : base.CenterScene(scene);
		}
		
		
		protected override SceneObject BuildMainScene()
		{
			var scene = base.BuildMainScene();

			return scene;
		}
		

		protected override void OnStartBtnPressed()
		{
			base.OnStartBtnPressed();

			// start hightlighting
			BuildDelayedAction(new DelayedAction(() =>
			{
				if (!IsDisposed)
				{
					if (m_selectionHighlightActvtr != null)
					{
						m_selectionHighlightActvtr.Start();
					}
				}
			}), 500);
		}

		
		protected override void FillSelectionControls(SceneObject scene)
		{
			var actions = new List<AbstractIntervalAction>(GetSelectionsAvailable(_currRound));
			var btnNameFormat = GetSelectionsPattern(_currRound);
			var cnt = GetSelectionsAvailable(_currRound);

			_selectionControls.Clear();
			for (int i = 0; i < cnt; ++i)
			{
				var btnSelection = (Button) scene.FindById(String.Format(btnNameFormat, i));
				// A per-iteration copy, so each handler reports its own index rather than the
				// final loop value.
				var choise = i;
				btnSelection.Up += (b, t1, t2) =>
				{
					// Disabling the button at release blocks a second selection of the same item.
					btnSelection.IsTouchable = false;
					OnItemSelected(choise);
				};
				_selectionControls.Add(btnSelection);

				// add unselect hack
				btnSelection.StateChanged += (button, down) =>
				{
					if (down)
					{
						if (m_selectionHighlightActvtr != null)
						{
							m_selectionHighlightActvtr.End();
							m_selectionHighlightActvtr = null;
						}
					}
				};

				// highlighting
				var stateHighlighted = ((StackedButton) btnSelection).Layout.GetComponent((int) (AbstractButtonExtension.States.Pressed | AbstractButtonExtension.States.Enable));
				var action = new ParallelInterval(scene.FindById<SceneObject>("item" + i).GetObjectActions("blinking"));
				action.Done += () =>
				{
					if (stateHighlighted.Visible && !btnSelection.Down)
					{
						stateHighlighted.Visible = false;
					}
				};
				actions.Add(action);
			}
			
			// One activator runs every item's blinking in parallel; it is registered here but
			// started only by the delayed callbacks.
			m_selectionHighlightActvtr = new ActionActivator(_game.FramePulse, new ParallelInterval(actions));
			AddActivator(m_selectionHighlightActvtr, false);
		}
		
		protected override void OnItemSelected(int selection)
		{
			base.OnItemSelected(selection);

			// stop hightlighting
			if (m_selectionHighlightActvtr != null)
			{
				m_selectionHighlightActvtr.End();
				m_selectionHighlightActvtr = null;
			}
		}
		
		protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
		{
			// Controls stay disabled through the showdown; GotoNextRound's transition turns them
			// back on.
			EnableControls(false);
			
			var round = _currRound;
			var scene = _mainScene;
			var game = _game;

			AbstractIntervalAction userAction = null;
			// Capacity is every choice except the user's own pick, which is built separately.
			var actionList = new List<AbstractIntervalAction>(GetSelectionsAvailable(round) - 1);
			double levelAmount = response.levelAmount;

			// showdown selections
			for (int i = 0; i < response.icons.Count; ++i)
			{
				var amount = (int)response.icons[i];
				var isUserSel = response.userSelection == i;
				// Any nonzero icon value counts as a winning item.
				var isWinning = amount != 0;
				if (isUserSel)
				{
					userAction = BuildShowdownAction(i, true, amount, isWinning, scene);
				}
				else
				{
					actionList.Add(BuildShowdownAction(i, false, amount, isWinning, scene));
				}
			}

			// play sound
			_totalWin2 = response.amount;
			// A zero levelAmount is a loss; e.g. a win in round 3 goes to round 4, a win in round
			// 5 finishes as a win, and a loss in any round finishes at once.
			var isLosing = levelAmount == 0;
			var exit = isLosing || _currRound >= GetRoundsCount();
			_soundManager.Play(isLosing ? "item_lose" : "item_win");

			// animate
			AbstractIntervalAction action;
			if (userAction != null)
			{
				// The user's reveal plays first and updates the total win text when done, then all
				// other reveals play together; without a matching user index only the others play.
				action = new SequenceInterval(userAction, new ParallelInterval(actionList));
				userAction.Done += UpdateTotalWinText;
			}
			else
			{
				action = new ParallelInterval(actionList);
			}
			action.Done += () =>
			{
				if (exit)
				{
					Finish(new FinishResult(response.totalWin, response.totalbet, !isLosing, true), 2000);
				}
				else
				{
					GotoNextRound();
				}
			};
			AddActivator(new ActionActivator(game.FramePulse, action));
		}


		private AbstractIntervalAction BuildShowdownAction(int itemIndex, bool isUserSelection, int amount, bool isWinning, SceneObject scene)
		{
			var itemRes = scene.FindById<SceneObject>("result" + itemIndex);
			var itemObj = scene.FindById<SceneObject>("item" + itemIndex);
			
			var itemResTextItems = itemRes.FindByType<BitmapTextSceneObject>();
			var amountStr = amount.StringSeparatedByCommaFromNumber();
			foreach (var item in itemResTextItems)
			{
				item.TextRenderer.Text = amountStr;
			}

			// E.g. in round 4 an unpicked item worth 0 gets item state "dimmed_no" and result
			// state "dimmed_loose"; in round 1 every unpicked result is simply "dimmed".
			string stateItem, stateRes;
			if (isUserSelection)
			{
				stateItem = isWinning ? "win" : "loose";
			}
			else
			{
				switch (_currRound)
				{
				case 2:
				case 4:
					stateItem = isWinning ? "dimmed" : "dimmed_no";
					break;
				default:
					stateItem = "dimmed";
					break;
				}
			}
			switch (_currRound)
			{
			case 1: stateRes = isUserSelection ? "win" : "dimmed"; break;
			default:
				if (isUserSelection)
				{
					stateRes = isWinning ? "win" : "loose";
				}
				else
				{
					stateRes = isWinning ? "dimmed_win" : "dimmed_loose";
				}
				break;
			}
			// Result and item animations are merged so both play as one parallel action.
			var actions = itemRes.GetObjectActions(stateRes);
			actions.AddRange(itemObj.GetObjectActions(stateItem));

			return new ParallelInterval(actions);
		}
		
		protected override SceneObject BuildFinishScene(bool isWinning)
		{
			var scene = base.BuildFinishScene(isWinning);

			// start jackpot popup
			if (_currRound == 5 && isWinning)
			{
				AbstractIntervalAction raysAction = BuildersHelper.CollectParallelAction(scene, "rays");
				AbstractIntervalAction animAction = BuildersHelper.CollectParallelAction(scene, "anim");

				m_actionActivatorWinPopup = new ActionActivator(_game.FramePulse, 
					new ParallelInterval(
						new RepeatInterval(animAction),
						new RepeatInterval(raysAction)
					)
				);
				m_actionActivatorWinPopup.Start();
			}

			return scene;
		}


		protected override bool ShowStartUpScreen()
		{
			// show the startup screen only if the game was exited after 1st round or earlier
			return !_startParams.IsRestored || (_startParams.IsRestored && _bonusStartGameMessage.bonusLevel == 0);
		}
		

		protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
		{
			// A stored level of 0 maps to round 1; any other level becomes the round number
			// directly, e.g. 3 resumes at round 3, with the total win taken from amount.
			if (bonusStartGameMessage.bonusLevel == 0)
			{
				_currRound = 1;
			}
			else
			{
				_currRound = (int)bonusStartGameMessage.bonusLevel;
			}

			_totalWin2 = bonusStartGameMessage.amount;
		}
	}
}
