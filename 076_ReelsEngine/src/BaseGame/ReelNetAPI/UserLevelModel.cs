/*
 * Plain record of the player's level, level-up flag, next reward and experience bounds.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI
{
	public class UserLevelModel
	{
		public long NextLevelReward { get; set; }
		public int Level { get; set; }
		public bool LevelUp { get; set; }
		public long NextLevelExperience { get; set; }
		public long PrevLevelExperience { get; set; }
	}
}
