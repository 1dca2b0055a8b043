/*
 * Runs a bonus minigame with a level-select lobby that leads into one of three pick games, and
 * rebuilds whichever of them was in progress when a session is restored. Each server response
 * passes through the swappable _converter delegate, which starts as Arena and is moved to round1,
 * Round2 or Round3 once a level is chosen, and each handler yields a lazy sequence of round
 * messages for the engine. Round indices follow a fixed plan: 0 is the lobby, sub game 0 uses 1
 * and 2, sub game 1 uses 3 and 4, sub game 2 uses 5, and the finish screens are 6, 7 and 8. The
 * pick handlers share mutable state (_step, _fail, _selectedIds, _notSelectedIds, _round3Steps),
 * so a restore must replay past picks through the same state before new responses arrive.
 */
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using Evtero.Utils;
using ZALVETIA.Machines.Slot.Events.TopPanelEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Evtero.Ext;
using Core;
using ZALVETIA.Machines;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame14
{
    
	/// <summary>
	/// Level picking happens on the client in OnRoundReady and GoToLevel, and the chosen sub game
	/// then decides how every later response is turned into messages.
	/// </summary>
	public class MiniGame14 : ZALVETIA.Machines.Minigame.MiniGamePluginV3.MiniGamePluginV3
	{
		
        private readonly IDispatcher _dispatcher;
		private readonly Random _random;
		/// <summary>
		/// Values read from the RESTORE_ICONS list and kept sorted; they are sent as pinkValues
		/// when sub game 0 starts or is restored.
		/// </summary>
		private List<int> _additionalValues;
		/// <summary>
		/// Paytable for sub game 2, where the index of a value is its pack number; GetPack reads
		/// it.
		/// </summary>
		private List<int> _round3Paytable;
		private readonly List<int> _openedLevels;
		private readonly List<int> _lockedLevels;
		private readonly int _userLevel;
		/// <summary>
		/// Cells already picked in the current row or board; Round2 clears it after every pick so
		/// that each row starts empty.
		/// </summary>
		private readonly List<int> _selectedIds;
		/// <summary>
		/// Cells still open on a pick board; its count becomes Picks, the number of picks left.
		/// </summary>
		private List<int> _notSelectedIds;
		private readonly List<BonusGameInfo> _bonusLobbyInfo;
		/// <summary>
		/// Handler for the next server response, swapped as the game moves from the lobby into a
		/// sub game.
		/// </summary>
		private Func<BonusLevelResponse, IEnumerable<IMessageCore>> _converter;
		/// <summary>
		/// Pick count for each of the four packs in sub game 2, and also the suffix of the item
		/// state names; a pack that reaches 3 ends the board.
		/// </summary>
		private readonly Dictionary<int, int> _round3Steps;
		private readonly List<string> _winIds;
		private readonly List<string> _winDimIds;
		private readonly List<string> _loseIds;
		private readonly List<string> _loseDimIds;
		private readonly StartParams14 _params;
		private int _subId;
		/// <summary>
		/// Row index in sub game 1, or the count of winning picks in sub game 0.
		/// </summary>
		private int _step;
		private int _fail;
		private int _level;
		
        /// <summary>
        /// The bonus id 14 is passed to the base class. startParams must be a StartParams14: if it
        /// is not, the as-cast gives null and reading UserLevel throws.
        /// </summary>
        public MiniGame14(IGameService gameService, MinigameStartParams startParams, SlotsGame game, IDispatcher dispatcher) : base (14, gameService, startParams, game)
		{
			_random = new Random();
			_additionalValues = new List<int>();
			_round3Paytable = new List<int>();
			_openedLevels = new List<int>();
			_lockedLevels = new List<int>();
			_selectedIds = new List<int>();
			_notSelectedIds = new List<int>();
			_round3Steps = new Dictionary<int, int>
			{
				{
					0,
					0
				},
				{
					1,
					0
				},
				{
					2,
					0
				},
				{
					3,
					0
				}
			};
			_winIds = new List<string>
			{
				"win_1",
				"win_2",
				"win_3"
			};
			_winDimIds = new List<string>
			{
				"win_dim_1",
				"win_dim_2",
				"win_dim_3"
			};
			_loseIds = new List<string>
			{
				"lose_1",
				"lose_2",
				"lose_3",
				"lose_4"
			};
			_loseDimIds = new List<string>
			{
				"lose_dim_1",
				"lose_dim_2",
				"lose_dim_3",
				"lose_dim_4"
			};
            _dispatcher = dispatcher;
			_params = (startParams as StartParams14);
			_converter = Arena;
			_userLevel = _params.UserLevel;
			_bonusLobbyInfo = _params.BonusLobbyInfo;
		}

		/// <summary>
		/// Hides the top panel for as long as the minigame runs; Stop shows it again. Neither
		/// message is awaited.
		/// </summary>
		public override void Start()
		{
			base.Start();
            EventAggregator.SendMessageAsync(new TopPanelVisible(false));
		}

		public override void Stop()
		{
			base.Stop();
            EventAggregator.SendMessageAsync(new TopPanelVisible(true));
		}

		/// <summary>
		/// localSelection is ignored, and the result depends only on which handler _converter holds
		/// at that moment.
		/// </summary>
		protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
		{
			return _converter(response);
		}
		
        /// <summary>
        /// Sorts the lobby entries into opened and locked levels and sends the lists to the lobby
        /// scene; OnRoundReady later uses _lockedLevels to wire the buttons.
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			List<int> openOnLevel = new List<int>();
			List<int> stepsToOpen = new List<int>();
			// Progress is summed over all entries, so a level's unlock term is compared with the
			// player's total progress, not with its own.
			int totalProgress = _bonusLobbyInfo.Sum((BonusGameInfo param) => param.userProgress);
			bool showCurrentLevel = false;
			foreach (BonusGameInfo bonusInfo in _bonusLobbyInfo)
			{
				// Only ids 1 and 2 can open, and only when the user level is strictly above
				// availableFromlevel and the total progress has reached termToOpen; other positive
				// ids fall through to the locked branch.
				if (bonusInfo.availableFromlevel < _userLevel && bonusInfo.termToOpen <= totalProgress && bonusInfo.id > 0 && bonusInfo.id < 3)
				{
					_openedLevels.Add(bonusInfo.id);
					if (bonusInfo.userProgress == 0)
					{
						showCurrentLevel = true;
					}
				}
				else if (bonusInfo.id > 0)
				{
					_lockedLevels.Add(bonusInfo.id);
					openOnLevel.Add(bonusInfo.availableFromlevel);
					// Steps still needed to unlock, for example termToOpen 10 with total progress
					// 7 gives 3.
					stepsToOpen.Add(bonusInfo.termToOpen - totalProgress);
				}
				else if (bonusInfo.id == 0 && bonusInfo.userProgress == 0)
				{
					showCurrentLevel = true;
				}
			}
			int openedLevelCount = _openedLevels.Count;
			if (openedLevelCount < 0)
			{
				openedLevelCount = 0;
			}
			// The lobby highlights level_N, where N is the number of opened levels, but only when
			// level 0 or an opened level has no progress yet; otherwise the marker is hidden.
			initMessage.SetValue("currentLevel", showCurrentLevel ? $"level_{openedLevelCount}" : "hide");
			initMessage.SetValue("openedLevels", _openedLevels);
			initMessage.SetValue("lockedLevels", _lockedLevels);
			initMessage.SetValue("openOnLevel", openOnLevel);
			initMessage.SetValue("stepsToOpen", stepsToOpen);
			base.InitializeStartMessage(initMessage, bonusMessage);
		}

		/// <summary>
		/// A fresh start sends no request and hands the base an empty response; the real request
		/// for a sub game is made in GoToLevel after the player picks a level. Only a restore with
		/// a known sub game id asks the server here.
		/// </summary>
		protected override Task<BonusLevelResponse> StartRequestAsync(int bonusId)
		{
			if (_params.IsRestored && _params.RestoreSubGameId != -1)
			{
				return base.StartRequestAsync(_params.RestoreSubGameId);
			}
			return Task.FromResult(new BonusLevelResponse());
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			int restoreSubGameId = _params.RestoreSubGameId;
			switch (restoreSubGameId)
			{
			// Any sub game id other than 0, 1 or 2, such as -1, restores to the lobby round 0.
			default:
				return new NextRoundMessage(0, new RoundMessage(MessageResult.Continue)
				{
					Result = MessageResult.StopPickingAfterAnimation
				})
				{
					PlayStartAnimation = false
				};
			case 0:
				return RestoreGame1(bonusMessage);
			case 1:
				return RestoreGame2(bonusMessage);
			case 2:
				return RestoreGame3(bonusMessage);
			}
		}

		/// <summary>
		/// Rebuilds sub game 0 on its 15-cell board by replaying each stored pick as a win or a
		/// lose message, so that _step, _fail and the open-cell count match the server.
		/// </summary>
		private INextRoundMessage RestoreGame1(BonusLevelResponse bonusMessage)
		{
			_notSelectedIds = Enumerable.Range(0, 15).ToList();
			_converter = round1;
			List<float> winIcons = new List<float>();
			List<string> winStates = new List<string>();
			List<float> loseIcons = new List<float>();
			List<string> loseStates = new List<string>();
			RoundMessage roundMessage = new RoundMessage(MessageResult.Continue)
			{
				Result = MessageResult.StopPickingAfterAnimation
			};
			if (bonusMessage.icons != null)
			{
				for (int i = 0; i < bonusMessage.icons.Count; i++)
				{
					RoundMessage pickMessage = new RoundMessage(MessageResult.Continue);
					// additionalIcons is read at the same index as icons, so both lists must have
					// the same length.
					if (bonusMessage.additionalIcons[i] > 0)
					{
						pickMessage.Result = MessageResult.StopPicking;
						winIcons.Add((float)bonusMessage.icons[i]);
						winStates.Add(_winIds[_random.Next(0, 3)]);
						pickMessage.SetValue("selectedIndex", bonusMessage.icons[i]);
						// winStates grows with each win, so every replayed win message carries all
						// the win states drawn up to that point; loseStates works the same way.
						pickMessage.SetValue("winState", winStates);
						pickMessage.SetValue("nextStep", ++_step);
					}
					else
					{
						pickMessage.Result = MessageResult.StopPickingAfterLose;
						loseIcons.Add((float)bonusMessage.icons[i]);
						loseStates.Add(_loseIds[_random.Next(0, 4)]);
						pickMessage.SetValue("selectedIndex", bonusMessage.icons[i]);
						pickMessage.SetValue("loseState", loseStates);
						pickMessage.SetValue("failState", $"fail_{_fail}");
						pickMessage.SetValue("nextFail", _fail);
						_fail++;
					}
					_notSelectedIds.Remove((int)bonusMessage.icons[i]);
					pickMessage.Picks = _notSelectedIds.Count;
					RestoreMessages.Add(pickMessage);
				}
			}
			else
			{
				// With no stored picks the game resumes at intro round 1 with a full board; with
				// picks it skips the intro and goes straight to round 2.
				_additionalValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
				_additionalValues.Sort();
				RestoreMessages.Add(new RoundMessage(MessageResult.Continue)
				{
					Picks = _notSelectedIds.Count
				});
				return new NextRoundMessage(1, roundMessage)
				{
					PlayStartAnimation = false
				};
			}
			_additionalValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
			_additionalValues.Sort();
			roundMessage.SetValue("pinkValues", _additionalValues);
			return new NextRoundMessage(2, roundMessage)
			{
				PlayStartAnimation = false
			};
		}

		/// <summary>
		/// Restores sub game 1 from the server's bonusLevel, which becomes the current row. Row 0
		/// resumes at intro round 3, and any later row resumes on board round 4.
		/// </summary>
		private INextRoundMessage RestoreGame2(BonusLevelResponse bonusMessage)
		{
			RoundMessage roundMessage = new RoundMessage(MessageResult.Continue)
			{
				Result = MessageResult.StopSpinStart
			};
			_converter = Round2;
			_step = (int)bonusMessage.bonusLevel;
			roundMessage.SetValue("currentRound", _step);
			roundMessage.SetValue("pantherPos", (_step > 0) ? "idle_1" : "idle");
			roundMessage.SetValue("totalWin", bonusMessage.amount);
			RestoreMessages.Add(roundMessage);
			RoundMessage boardMessage = new RoundMessage(MessageResult.Continue)
			{
				Result = MessageResult.StopPickingAfterAnimation
			};
			if (_step == 0)
			{
				return new NextRoundMessage(3, boardMessage)
				{
					PlayStartAnimation = false
				};
			}
			return new NextRoundMessage(4, boardMessage)
			{
				PlayStartAnimation = false
			};
		}

		private INextRoundMessage RestoreGame3(BonusLevelResponse bonusMessage)
		{
			// Restores sub game 2 on its 12-cell board. Each stored pick is replayed as the same
			// pair of init and stop messages that Round3 sends, which also rebuilds the per-pack
			// counts.
			_notSelectedIds = Enumerable.Range(0, 12).ToList();
			_converter = Round3;
			_round3Paytable = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
			RoundMessage roundMessage;
			if (bonusMessage.icons != null && bonusMessage.icons.Count > 0)
			{
				for (int i = 0; i < bonusMessage.icons.Count; i++)
				{
					RoundMessage initPickMessage = new RoundMessage(MessageResult.Continue);
					// The pack comes from the stored value, not from the cell, because
					// _round3Paytable has just been loaded from RESTORE_ICONS.
					int pack = GetPack(bonusMessage.values[i]);
					_notSelectedIds.Remove((int)bonusMessage.icons[i]);
					initPickMessage.Result = MessageResult.InitItemPickState;
					initPickMessage.SetValue("selectedItem", $"item_{pack}_{_round3Steps[pack]}");
					initPickMessage.SetValue("selectedIndex", bonusMessage.icons[i]);
					RoundMessage stopPickMessage = new RoundMessage(MessageResult.Continue);
					_selectedIds.Add((int)bonusMessage.icons[i]);
					stopPickMessage.Result = MessageResult.StopPicking;
					stopPickMessage.SetValue("selectedIndex", bonusMessage.icons[i]);
					stopPickMessage.SetValue("selectedValue", bonusMessage.values[i]);
					stopPickMessage.SetValue("selectedPack", pack);
					stopPickMessage.SetValue("selectedItem", $"item_{pack}_{_round3Steps[pack]}");
					stopPickMessage.SetValue("pickedItem", $"picked_item_{pack}_{_round3Steps[pack]}");
					stopPickMessage.SetValue("selectedStep", _round3Steps[pack]);
					// The second pick of a pack, at count 1, shows the shine. For example, a
					// pack's third pick uses item_2_2 and step 2 and no shine.
					stopPickMessage.SetValue("shineState", (_round3Steps[pack] == 1) ? "show" : "default");
					stopPickMessage.Picks = _notSelectedIds.Count;
					_round3Steps[pack]++;
					RestoreMessages.Add(initPickMessage);
					RestoreMessages.Add(stopPickMessage);
				}
			}
			else
			{
				RestoreMessages.Add(new RoundMessage(MessageResult.Continue)
				{
					Picks = _notSelectedIds.Count
				});
			}
			roundMessage = new RoundMessage(MessageResult.Continue)
			{
				Result = MessageResult.StopPickingAfterAnimation
			};
			return new NextRoundMessage(5, roundMessage)
			{
				PlayStartAnimation = false
			};
		}

		/// <summary>
		/// Handles the response to the level request. It stores the extra values and the paytable,
		/// points _converter at the chosen sub game and moves the engine to that game's first
		/// round: 1, 3 or 5 for _subId 0, 1 or 2. GoToLevel also calls it directly.
		/// </summary>
		private IEnumerable<IMessageCore> Arena(BonusLevelResponse response)
		{
			_additionalValues = response.GetAdditionalValueList<int>("RESTORE_ICONS");
			if (_additionalValues == null)
			{
				_additionalValues = new List<int>();
			}
			// A null list is replaced with an empty one before sorting, so later code never sees
			// null here.
			_additionalValues.Sort();
			_round3Paytable = response.values;
			RoundMessage initRoundSelectionMessage = new RoundMessage(MessageResult.Continue)
			{
				Result = MessageResult.StopPicking
			};
			RoundMessage nextRoundMessage = new RoundMessage(MessageResult.StopPickingAfterAnimation);
			switch (_subId)
			{
			case 0:
				_level = 1;
				_notSelectedIds = Enumerable.Range(0, 15).ToList();
				_converter = round1;
				break;
			case 1:
				_level = 3;
				_converter = Round2;
				break;
			case 2:
				_level = 5;
				_notSelectedIds = Enumerable.Range(0, 12).ToList();
				_converter = Round3;
				nextRoundMessage.Picks = 12;
				break;
			// An unknown _subId goes to round 1 but leaves _converter as it is.
			default:
				_level = 1;
				break;
			}
			initRoundSelectionMessage.SetValue("selectedIndex", _subId);
			yield return initRoundSelectionMessage;
			yield return new NextRoundMessage(_level, nextRoundMessage);
		}

		/// <summary>
		/// Handles one pick in sub game 0. A first value above zero counts as a win; an empty
		/// values list gives 0 and so counts as a lose.
		/// </summary>
		private IEnumerable<IMessageCore> round1(BonusLevelResponse response)
		{
			RoundMessage roundMessage = new RoundMessage(MessageResult.Continue);
			_selectedIds.Add(response.userSelection);
			if (response.values.FirstOrDefault() > 0)
			{
				roundMessage.Result = MessageResult.StopPicking;
				roundMessage.SetValue("nextStep", ++_step);
			}
			else
			{
				roundMessage.Result = MessageResult.StopPickingAfterLose;
				// nextFail is sent with the count from before this pick, and only then is it
				// replaced by the server's failsCount.
				roundMessage.SetValue("nextFail", _fail);
				_fail = response.failsCount;
			}
			_notSelectedIds.Remove(response.userSelection);
			// Both a random win state and a random lose state are attached, and the scene uses the
			// one that matches Result.
			roundMessage.SetValue("winState", _winIds[_random.Next(0, 3)]);
			roundMessage.SetValue("loseState", _loseIds[_random.Next(0, 4)]);
			roundMessage.SetValue("selectedIndex", response.userSelection);
			yield return roundMessage;
			// The iterator resumes here only after the pick message has been taken, so the game
			// state is read at that moment.
			if (BonusGameState != BonusState.Win)
			{
				yield break;
			}
			StopMessagesQueue(true);
			ClearMessagesQuery();
			yield return GetFinalMessage1(response);
			IRoundMessage message = GetFinishMessage(response, GetFormula(response));
			yield return new NextRoundMessage(6, message);
			// Because this follows the last yield, it runs only if the consumer asks for one more
			// element after the finish message.
			EventAggregator.SendMessageAsync(new ProgressiveBonusCompleted(null));
		}
		
        /// <summary>
        /// Handles one pick in sub game 1, where each row is a set of fence buttons and a pick with
        /// a positive levelAmount wins.
        /// </summary>
        private IEnumerable<IMessageCore> Round2(BonusLevelResponse response)
		{
			RoundMessage roundMessage = new RoundMessage(MessageResult.Continue);
			_selectedIds.Add(response.userSelection);
			if (response.levelAmount > 0.0)
			{
				roundMessage.Result = MessageResult.StopPicking;
				roundMessage.SetValue("selectedValue", response.levelAmount);
				roundMessage.SetValue("CurrentRound", _step);
			}
			else
			{
				roundMessage.Result = MessageResult.StopPickingAfterLose;
			}
			roundMessage.SetValue("selectedIndex", response.userSelection);
			// Button ids combine row and column, for example row 2 and selection 1 give
			// Round_2_fenceBtn_1.
			roundMessage.SetValue("selectedBtn", $"Round_{_step}_fenceBtn_{response.userSelection}");
			roundMessage.SetValue("totalWin", response.amount);
			List<string> dimWin = new List<string>();
			List<float> dimWinValue = new List<float>();
			List<string> dimLose = new List<string>();
			List<float> dimLoseValue = new List<float>();
			// The other buttons in the row are revealed using response.icons: positive values go
			// to the win list and the rest to the lose list. The picked button is skipped because
			// it is in _selectedIds.
			for (int i = 0; i < response.icons.Count; i++)
			{
				if (_selectedIds.Contains(i))
				{
					continue;
				}
				if (response.icons[i] > 0)
				{
					dimWin.Add($"Round_{_step}_fenceBtn_{i}");
					dimWinValue.Add((float)response.icons[i]);
				}
				else
				{
					dimLose.Add($"Round_{_step}_fenceBtn_{i}");
					dimLoseValue.Add((float)response.icons[i]);
				}
			}
			_selectedIds.Clear();
			roundMessage.SetValue("dimWin", dimWin);
			roundMessage.SetValue("dimWinValue", dimWinValue);
			roundMessage.SetValue("dimLose", dimLose);
			roundMessage.SetValue("dimLoseValue", dimLoseValue);
			yield return roundMessage;
			if (BonusGameState == BonusState.Win)
			{
				StopMessagesQueue(true);
				ClearMessagesQuery();
				RoundMessage finalTypeMessage = new RoundMessage(MessageResult.Continue)
				{
					Result = MessageResult.FinishPicking
				};
				yield return finalTypeMessage;
				IRoundMessage message = GetFinishMessage(response, GetFormula(response));
				yield return new NextRoundMessage(7, message);
				EventAggregator.SendMessageAsync(new ProgressiveBonusCompleted(null));
			}
			else
			{
				// If the game is not over, this asks for exactly one pick in the next row, resets
				// the selection arguments to their defaults and moves _step forward.
				RoundMessage nextRowMessage = new RoundMessage(MessageResult.Continue)
				{
					Result = MessageResult.StopPick,
					SelectionArgs = GetSelectionArgs(response.userSelection)
				};
				nextRowMessage.Picks = 1;
				nextRowMessage.SelectionArgs.RestoreDefaults = true;
				nextRowMessage.SetValue("nextRound", ++_step);
				yield return nextRowMessage;
			}
		}

		/// <summary>
		/// Handles one pick in sub game 2. The won amount is mapped to a pack, and that pack's next
		/// item state is shown.
		/// </summary>
		private IEnumerable<IMessageCore> Round3(BonusLevelResponse response)
		{
			RoundMessage initMessage = new RoundMessage(MessageResult.Continue);
			int pack = GetPack((float)response.amount);
			_notSelectedIds.Remove(response.userSelection);
			initMessage.Result = MessageResult.InitItemPickState;
			initMessage.SetValue("selectedItem", $"item_{pack}_{_round3Steps[pack]}");
			initMessage.SetValue("selectedIndex", response.userSelection);
			yield return initMessage;
			RoundMessage stopMessage = new RoundMessage(MessageResult.Continue);
			_selectedIds.Add(response.userSelection);
			stopMessage.Result = MessageResult.StopPicking;
			stopMessage.SetValue("selectedIndex", response.userSelection);
			stopMessage.SetValue("selectedValue", response.amount);
			stopMessage.SetValue("selectedPack", pack);
			stopMessage.SetValue("selectedItem", $"item_{pack}_{_round3Steps[pack]}");
			stopMessage.SetValue("pickedItem", $"picked_item_{pack}_{_round3Steps[pack]}");
			stopMessage.SetValue("selectedStep", _round3Steps[pack]);
			stopMessage.SetValue("shineState", (_round3Steps[pack] == 1) ? "show" : "default");
			_round3Steps[pack]++;
			yield return stopMessage;
			// The third pick of any one pack ends the board. That check runs twice so that an
			// extra Continue message goes out before the reveal.
			if (_round3Steps[pack] >= 3)
			{
				RoundMessage checkMessage = new RoundMessage(MessageResult.Continue)
				{
					Result = MessageResult.Continue
				};
				yield return checkMessage;
			}
			if (_round3Steps[pack] >= 3)
			{
				List<int> indexes = new List<int>();
				List<string> dimmedStates = new List<string>();
				for (int i = 0; i < response.icons.Count; i++)
				{
					// Each unpicked cell is shown as the next free item state of its own pack, and
					// each such cell also raises that pack's count.
					if (!_selectedIds.Contains(i))
					{
						indexes.Add(i);
						int iconPack = GetPack(response.icons[i]);
						dimmedStates.Add($"item_{iconPack}_{_round3Steps[iconPack]}");
						_round3Steps[iconPack]++;
					}
				}
				for (int j = 0; j < indexes.Count; j++)
				{
					RoundMessage updateMessage = new RoundMessage(MessageResult.StopPick);
					updateMessage.SetValue("selectedItem", dimmedStates[j]);
					updateMessage.SetValue("selectedIndex", indexes[j]);
					yield return updateMessage;
				}
				IMessageCore finalMessage3 = GetFinalMessage3(response, pack, indexes, dimmedStates);
				yield return finalMessage3;
			}
			if (BonusGameState == BonusState.Win)
			{
				StopMessagesQueue(true);
				ClearMessagesQuery();
				IRoundMessage message = GetFinishMessage(response, GetFormula(response));
				yield return new NextRoundMessage(8, message);
				EventAggregator.SendMessageAsync(new ProgressiveBonusCompleted(null));
			}
		}
	
		/// <summary>
		/// Finds the first paytable index whose value equals amount, comparing int with float, and
		/// returns -1 if none matches. Callers use the result as a key into _round3Steps, which has
		/// only the keys 0 to 3.
		/// </summary>
		private int GetPack(float amount)
		{
			for (int i = 0; i < _round3Paytable.Count; i++)
			{
				if (_round3Paytable[i] == amount)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Final reveal for sub game 0. Unpicked cells from zIcons are split by whether their value
		/// is above zero, and each gets a random dimmed win or lose state.
		/// </summary>
		private IMessageCore GetFinalMessage1(BonusLevelResponse response)
		{
			RoundMessage roundMessage = new RoundMessage(MessageResult.Finish);
			List<int> dimWin = new List<int>();
			List<string> dimWinState = new List<string>();
			List<int> dimLose = new List<int>();
			List<string> dimLoseState = new List<string>();
			// Picked cells are left out using _selectedIds, which round1 fills but never clears.
			dimWin.AddRange(from item in response.zIcons
			where item.value > 0 && !_selectedIds.Contains(item.position)
			select item.position);
			dimLose.AddRange(from item in response.zIcons
			where item.value <= 0 && !_selectedIds.Contains(item.position)
			select item.position);
			for (int i = 0; i < dimWin.Count; i++)
			{
				dimWinState.Add(_winDimIds[_random.Next(0, 3)]);
			}
			for (int j = 0; j < dimLose.Count; j++)
			{
				dimLoseState.Add(_loseDimIds[_random.Next(0, 4)]);
			}
			roundMessage.SetValue("dimWin", dimWin);
			roundMessage.SetValue("dimWinState", dimWinState);
			roundMessage.SetValue("dimLose", dimLose);
			roundMessage.SetValue("dimLoseState", dimLoseState);
			return roundMessage;
		}
		
        private IMessageCore GetFinalMessage3(BonusLevelResponse response, int pack, List<int> indexes, List<string> dimmedStates)
		{
			RoundMessage roundMessage = new RoundMessage(MessageResult.Finish);
			roundMessage.SetValue("winId", pack);
			roundMessage.SetValue("selectedItem", dimmedStates);
			roundMessage.SetValue("selectedIndex", indexes);
			return roundMessage;
		}
		
        /// <summary>
        /// On round 5 it adds the winning pack as a 1-based winId; for example, an amount found at
        /// paytable index 2 gives winId 3. Sharing is always turned off, and the cast needs the
        /// base message to implement ISharingMessage.
        /// </summary>
        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
		{
			IRoundMessage finishMessage = base.GetFinishMessage(response, formula);
			if (base.MiniGameEngine.CurrentRoundIndex == 5)
			{
				int pack = GetPack((float)response.amount);
				finishMessage.SetValue("winId", pack + 1);
			}
			((ISharingMessage)finishMessage).IsShare = false;
			return finishMessage;
		}

		/// <summary>
		/// Builds the multiplier text shown on the finish screen, for example a totalWin of 500 on
		/// a totalbet of 50 reads as 10 x 50 = 500, with each number formatted by
		/// ToCommaSeparatedString.
		/// </summary>
		private string GetFormula(BonusLevelResponse response)
		{
			return $"{(response.totalWin / response.totalbet).ToCommaSeparatedString()} x {response.totalbet.ToCommaSeparatedString()} = {response.totalWin.ToCommaSeparatedString()}";
		}

		protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
		{
			// Lobby wiring runs on the game thread because it changes scene nodes and click
			// handlers.
			if (base.MiniGameEngine.CurrentRoundIndex == 0 && base.MiniGameEngine.CurrentRound != null && base.MiniGameEngine.CurrentRound.Scene != null)
			{
				_dispatcher.ToGameThreadAsync(delegate
				{
					ContainerNode popup = base.MiniGameEngine.CurrentRound.Scene;
					for (int i = 0; i < 3; i++)
					{
						ButtonNode btn = popup.FindById<ButtonNode>($"LevelBtn_{i}");
						// Level 0 is never locked because only positive ids enter _lockedLevels. A
						// locked button shows its unlock-steps table and can be clicked any number
						// of times.
						if (i > 0 && _lockedLevels.Contains(i))
						{
							int k = i;
							btn.Clicked += delegate
							{
								ControlNode controlNode = popup?.FindById<ControlNode>($"Table_{k}");
								if (controlNode != null)
								{
									controlNode.StateMachine.SendEvent(new ParamEvent<string>("show_steps"));
								}
							};
						}
						else if (!_lockedLevels.Contains(i))
						{
							if (i > 0)
							{
								popup?.FindById<ControlNode>($"LevelBtn_{i}").StateMachine.SendEvent(new ParamEvent<string>("up"));
							}
							int k = i;
							// The handler removes itself before calling GoToLevel, so repeated
							// clicks on one button send only one request. Handlers on other
							// buttons stay in place.
							Action onClicked = null;
							onClicked = delegate
							{
								btn.Clicked -= onClicked;
								GoToLevel(popup, k);
							};
							btn.Clicked += onClicked;
						}
					}
				}, "OnRoundReady");
			}
			// Intro rounds 1 and 3 skip ahead either when tapBtn is clicked or when the scene
			// leaves its default state.
			if (base.MiniGameEngine.CurrentRoundIndex == 1 || base.MiniGameEngine.CurrentRoundIndex == 3)
			{
				ContainerNode popup = base.MiniGameEngine.CurrentRound?.Scene;
				popup.FindById<ButtonNode>("tapBtn").Clicked += SkipIntro;
				var stateMachine = (popup as ControlNode)?.StateMachine;
				AbstractState toRemove = stateMachine?.FindStateById("default");
				if (toRemove != null)
				{
					toRemove.Exited += SkipIntro;
				}
			}
			else if (base.MiniGameEngine.CurrentRoundIndex == 5)
			{
				ContainerNode popup = base.MiniGameEngine?.CurrentRound?.Scene;
				ButtonNode startBtn = popup.FindById<ButtonNode>("start");
				ControlNode startPopup = popup.FindById<ControlNode>("start_popup");
				startBtn.Clicked += delegate
				{
					startPopup.StateMachine.SendEvent(new ParamEvent<string>("default"));
				};
			}
		}
		
        /// <summary>
        /// Shows the chosen table and then requests the sub game from the server. _subId is set
        /// before the request because Arena reads it to choose the next round.
        /// </summary>
        private async void GoToLevel(ContainerNode popup, int k)
		{
			ControlNode controlNode = popup?.FindById<ControlNode>($"Table_{k}");
			if (controlNode != null)
			{
				controlNode.StateMachine.SendEvent(new ParamEvent<string>("show"));
			}
			_subId = k;
			try
			{
				BonusLevelResponse bonusMess = await base.StartRequestAsync(k);
				foreach (IMessageCore message in Arena(bonusMess))
				{
					base.MiniGameEngine?.ProceedMessage(message, false);
				}
			}
			catch (global::Core.AppException)
			{
				base.OnMiniGameEnded(this, new GameMessage());
			}
		}
		
        /// <summary>
        /// Moves from an intro round to the board right after it: round 1 leads to 2, with all 15
        /// picks open, and round 3 leads to 4. Both carry the stored pinkValues.
        /// </summary>
        private void SkipIntro()
		{
			RoundMessage initRoundMessage = new RoundMessage(MessageResult.Continue);
			initRoundMessage.SetValue("pinkValues", _additionalValues);
			if (base.MiniGameEngine.CurrentRoundIndex == 1)
			{
				initRoundMessage.Picks = 15;
			}
			NextRoundMessage message = new NextRoundMessage(base.MiniGameEngine.CurrentRoundIndex + 1, initRoundMessage);
			base.MiniGameEngine.ProceedMessage(message, false);
		}
	}
}
