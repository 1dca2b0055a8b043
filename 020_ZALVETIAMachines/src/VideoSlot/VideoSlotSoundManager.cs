/*
 * Maps each sound name to an Ogg file under slot/sounds, so the name spin resolves to
 * slot/sounds/spin.ogg; everything else is inherited from SoundManager.
 */
using Evtero;
using Evtero.Audio;
using Evtero.Content;
using Slots.Common;
using Slots.Common.DeviceInfo;

namespace ZALVETIA.Machines.VideoSlot
{
    class VideoSlotSoundManager : SoundManager
    {
        public VideoSlotSoundManager(Evtero.Game game, IContentManager contentManager, UserSettings userSettings)
            : base(game, contentManager, userSettings)
        { }
        protected override string GetFileName(string name)
        {
            return $"slot/sounds/{name}.ogg";
        }
    }
}
