/*
 * Exposes the static reel layout: spun reel strips plus each reel's height.
 */
namespace ReelsEngine.BaseGame.Config {
    public interface IStaticConfig {
        int[][] SpinedReels { get; }
        int[] ReelsHeight { get; }
    }
}
