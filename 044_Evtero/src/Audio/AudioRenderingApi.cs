/*
 * Identifies an audio backend; NullAudioDevice reports Null, value zero, the default.
 */
namespace Evtero.Audio
{
    public enum AudioRenderingApi
    {
        Null = 0,
        OpenAl = 1,
        OpenSl = 2,
        XAudio = 3,
        AvAudio = 4,
        SilkOpenAl = 5,
    }
}
