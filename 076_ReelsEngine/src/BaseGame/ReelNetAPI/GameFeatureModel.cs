/*
 * Plain data: two integer ids, a double Value and a GameFeatureType, all settable.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class GameFeatureModel
    {
        public int Id { get; set; }
        
        public int LevelId { get; set; }

        public double Value { get; set; }

        public GameFeatureType Type { get; set; }
    }
}
