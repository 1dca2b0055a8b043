/*
 * Source of one channel's samples, a float for each integer sample index.
 */
namespace Evtero.Audio.Generation
{
    public interface IChannelStream
    {
        float ReadSample(int sample);
    }
}
