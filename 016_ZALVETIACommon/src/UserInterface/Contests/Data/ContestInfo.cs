/*
 * Bundles one contest's response data with lazily built rank, top-three, running and
 * winning-history lists, plus callbacks for the player avatar and for turning a history item into
 * display data. Each list is built on the first read of its property, and its Lazy wrapper then
 * returns that same list on every later read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.API.Model.Contests;
using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.Contests.Data
{
	public class ContestInfo
	{
		private readonly Lazy<List<ContestRankItemData>> _rank;
		private readonly Lazy<List<ContestTop3ItemData>> _top3;
		private readonly Lazy<List<ContestRunningItemData>> _running;
		private readonly Lazy<Task<List<ContestWinningHistoryItemData>>> _history;
		private readonly Func<Size, Task<SpriteNode>> _playerAvatarFunc;

		public Func<WinningHistoryItem, ContestWinningHistoryItemData> CreateWinSceneFunc { get; }

		public ContestInfo(ContestInfoResponse dto, bool standAlone, Lazy<List<ContestRankItemData>> rank, Lazy<List<ContestTop3ItemData>> top3, Lazy<List<ContestRunningItemData>> running, Lazy<Task<List<ContestWinningHistoryItemData>>> history, Func<Size, Task<SpriteNode>> playerAvatarFunc, Func<WinningHistoryItem, ContestWinningHistoryItemData> createWinSceneFunc)
		{
			Dto = dto;
			StandAlone = standAlone;
			_rank = rank;
			_top3 = top3;
			_running = running;
			_history = history;
			_playerAvatarFunc = playerAvatarFunc;
			CreateWinSceneFunc = createWinSceneFunc;
		}

		public ContestInfoResponse Dto { get; private set; }
		public bool StandAlone { get; private set; }

		public List<ContestRankItemData> Rank => _rank.Value;

		public List<ContestTop3ItemData> Top3 => _top3.Value;

		public List<ContestRunningItemData> Running => _running.Value;

		/// <summary>
		/// The Lazy caches the task itself, so every read returns the same task and the history is
		/// produced once; awaiting it again starts no new work.
		/// </summary>
		public Task<List<ContestWinningHistoryItemData>> History => _history.Value;

		/// <summary>
		/// Not cached: each call runs the avatar callback again with the given size.
		/// </summary>
		public Task<SpriteNode> GetAvatar(Size size)
		{
			return _playerAvatarFunc(size);
		}
	}
}
