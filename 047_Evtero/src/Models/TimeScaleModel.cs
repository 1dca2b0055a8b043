/*
 * Holds a local time scale and derives the world time scale by multiplying it by a parent's world
 * value; Identity has 1 for both.
 */
namespace Evtero.Models
{
    public class TimeScaleModel : AbstractModel
    {
        public static readonly TimeScaleModel Identity = CreateIdentitySoundModel();
        public static readonly int IntType = ModelsRegistrator.DefaultModelsRegistrator.TimeScaleModelTypeInt;
        public float TimeScale;
        public float WorldTimeScale;

        protected static TimeScaleModel CreateIdentitySoundModel()
        {
            var timeScaleModel = new TimeScaleModel();
            timeScaleModel.WorldTimeScale = timeScaleModel.TimeScale;
            return timeScaleModel;
        }

        public TimeScaleModel()
        {
            TimeScale = 1;
        }

        /// <summary>
        /// Example: TimeScale 2 under a parent world scale of 0.5 gives 1; the parent's value must
        /// already be current, and a null parent throws.
        /// </summary>
        public void CalculateWorldParams(TimeScaleModel parentModel)
        {
            WorldTimeScale = TimeScale * parentModel.WorldTimeScale;
        }
    }
}
