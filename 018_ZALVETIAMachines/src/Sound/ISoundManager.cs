/*
 * Defines a disposable sound service that loads, plays, streams, pauses and stops sounds by name,
 * raises events when sound or music options change, and plays several names at once.
 */
using System.Collections.Generic;
using System;
using Evtero.AudioPlayers;

namespace ZALVETIA.Machines.Sound
{
    public interface ISoundManager : IDisposable
    {
        void Load();
        void Unload();
        void Pause(bool pause);

        Sound LoadSound(string soundName);

        Sound Play(string soundName, bool looped = false, bool forcePlay = false);

        StreamingPlayer CreateStreamedSound(string soundName);

        void Stop(string soundName);

        void StopAll();

        event Action OnSoundOptionsChanged;

        event Action OnMusicOptionsChanged;

        IEnumerable<Sound> Play(params string[] sounds);
    }
}
