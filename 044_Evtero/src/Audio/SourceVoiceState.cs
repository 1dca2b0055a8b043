/*
 * Playback state of a source voice; NullSourceVoice stops counting play time while it is Paused.
 */
namespace Evtero.Audio
{
    public enum SourceVoiceState
    {
        Played = 0,
        Paused = 1,
        Stopped = 2,
    }
}
