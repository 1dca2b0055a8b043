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
        // The names other versions of the players and video nodes use.
        Default = None,
        Av = Video,
        Streaming = Video,
    }
}
