/*
 * Kinds of game feature; zero is Undefined, so defaults read undefined.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI {
    public enum GameFeatureType {
        Undefined = 0, Bet, Line, Multiplier
    }
}
