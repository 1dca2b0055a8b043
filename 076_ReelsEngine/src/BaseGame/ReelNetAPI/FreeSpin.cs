/*
 * Plain data: an IsBegin flag and a spin Count, false and zero until set.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class FreeSpin
    {
        public bool IsBegin;

        public int Count;
    }
}
