using Evtero.Graphics.Effects;

namespace Evtero.Models
{
    /// <summary>
    /// Mask stack where slot 0 is this node's own mask and the rest are copied from a parent stack.
    /// </summary>
    public class MultiMaskModel : AbstractModel
    {
        public static readonly int IntType = ModelsRegistrator.DefaultModelsRegistrator.MultiMaskModelTypeInt;
        public const int MaxMaskModels = 4;

        public readonly MaskModel[] MaskModels = new MaskModel[MaxMaskModels];
        public MaskMode MaskMode;
        public int ModelsCount;

        public MultiMaskModel(MaskModel maskModel)
        {
            MaskModels[0] = maskModel;
            ModelsCount = 1;
        }

        /// <summary>
        /// Resets to the own mask, then appends the parent's masks after it; parent masks that do not
        /// fit in the four slots are not copied.
        /// </summary>
        public void AppendFrom(MultiMaskModel multiMaskModel)
        {
            ModelsCount = 1;
            var models = multiMaskModel.MaskModels;
            for (var i = 0; i < multiMaskModel.ModelsCount && ModelsCount < MaxMaskModels; i++)
            {
                MaskModels[ModelsCount++] = models[i];
            }
        }
    }
}
