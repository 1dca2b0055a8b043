using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Evtero;
using Evtero.Audio;
using Evtero.AudioPlayers;
using Slots.Common.DeviceInfo;

namespace ZALVETIA.Machines.Sound
{
    /// <summary>
    /// The sounds of one package, as its sounds.xml lists them: &lt;sounds&gt; with &lt;effect name="..."/&gt; entries (loaded
    /// whole through the package's content) and &lt;song name="..."/&gt; entries (streamed); each name is the file's path in
    /// the package.
    /// </summary>
    public class SoundManager : BaseSoundManager
    {
        // Filled by LoadSoundFile, which the base constructor calls before this constructor's body runs.
        private readonly List<string> _effectNames = new List<string>();
        private readonly List<string> _songNames = new List<string>();

        public SoundManager(Game game, PackageInfo packageInfo, UserSettings userSettings)
            : base(game, packageInfo, userSettings)
        {
        }

        protected override void LoadSoundFile(Stream packageStream)
        {
            using (packageStream)
            {
                foreach (var element in XDocument.Load(packageStream).Root.Elements())
                {
                    var name = (string)element.Attribute("name");
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    (element.Name.LocalName == "song" ? _songNames : _effectNames).Add(name);
                }
            }
        }

        protected override Dictionary<string, Sound> GetAllEffects()
        {
            var effects = new Dictionary<string, Sound>();
            foreach (var name in _effectNames)
            {
                var resource = GetContentManager().Load<SoundResource>(name);
                if (resource != null)
                {
                    effects[name] = new Sound(resource, new SoundPlayer(Game.AudioSupport, Game.Platform.GameThreadEnvironment));
                }
            }
            return effects;
        }

        protected override Dictionary<string, Sound> GetAllSongs()
        {
            var songs = new Dictionary<string, Sound>();
            foreach (var name in _songNames)
            {
                var player = CreateStreamedSound(name);
                if (player != null)
                {
                    songs[name] = new Sound(player);
                }
            }
            return songs;
        }
    }
}
