/*
 * Plain data for a game-start reply, with no logic: reel layouts, free-spin and bonus values, an
 * embedded SpinResponse, collapse flags, user status and level, line count and an int-keyed
 * paytable.
 */
using System.Collections;
using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
	public class StartGameResponse
	{
		public List<GameFeatureModel> GameFeatures { get; set; }
		public List<List<int>> InitialReels;
		public List<List<int>> ViewReels;
		public List<List<int>> SpinedReels;
		public int CurrentFreeSpins;
		public bool HasBonus;
		public int BonusNumber;
		public SpinResponse SpinResponse;
		public IList PreviousCollapsedIcons;
		public bool Collapsing;
		public bool ProceedEvaluation;
		public UserStatusModel UserStatusModel { get; set; }
		public UserLevelModel UserLevelModel { get; set; }
		public int LinesCount { get; set; }
		public IReadOnlyDictionary<int, PayTableItem> Paytable;
	}
}
