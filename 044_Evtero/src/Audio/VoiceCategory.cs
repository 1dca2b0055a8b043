namespace Evtero.Audio
{
    public enum VoiceCategory
    {
        None = 0,
        Music = 1,
        Video = 2,
        Effect = 3,
        Voice = 4,
        Custom = 5,
    }
}
