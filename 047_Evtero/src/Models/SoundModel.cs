/*
 * Holds a local volume and derives a world volume by multiplying it by a parent's world volume.
 * Identity has 1 for both values, so a parent set to Identity leaves a volume as it is.
 */
namespace Evtero.Models
{
    public class SoundModel : AbstractModel
    {
        public static readonly SoundModel Identity = CreateIdentitySoundModel();
        public static readonly int IntType = ModelsRegistrator.DefaultModelsRegistrator.SoundModelTypeInt;
        public float Volume;
        public float WorldVolume;

        protected static SoundModel CreateIdentitySoundModel()
        {
            var soundModel = new SoundModel();
            soundModel.WorldVolume = soundModel.Volume;
            return soundModel;
        }

        public SoundModel()
        {
            Volume = 1;
        }

        /// <summary>
        /// Example: Volume 0.5 under a parent with WorldVolume 0.8 gives 0.4; the parent's world
        /// value must already be up to date.
        /// </summary>
        public void CalculateWorldParams(SoundModel parentModel)
        {
            WorldVolume = Volume * parentModel.WorldVolume;
        }
    }
}
