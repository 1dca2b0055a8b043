/*
 * Combines an object's own rasterizer model and the ones inherited from its parent into a single
 * world scissor. AppendFrom keeps slot 0 and copies the parent's models after it, up to four in
 * total. Calculate then intersects the world scissors of the enabled models, reading values that
 * RasterizerModel.Calculate produces.
 */
using Evtero.Utils;

namespace Evtero.Models
{
    public class MultiRasterizerModel : AbstractModel
    {
        public const int MaxRasterizerModels = 4;
        public static readonly int IntType = ModelsRegistrator.DefaultModelsRegistrator.MultiRasterizerModelTypeInt;
        /// <summary>
        /// Starts at MinValue/2 with a width of MaxValue, so it spans about -MaxValue/2 to
        /// +MaxValue/2, a starting area that any real scissor intersects down to itself.
        /// </summary>
        private static readonly RectangleF Maximum = new RectangleF(float.MinValue / 2, float.MinValue / 2, float.MaxValue, float.MaxValue);
        public readonly RasterizerModel[] RasterizerModels = new RasterizerModel[MaxRasterizerModels];
        public int ModelsCount;
        public bool WorldEnable;
        public RectangleF WorldScissor;

        public MultiRasterizerModel(RasterizerModel model)
        {
            RasterizerModels[0] = model;
            ModelsCount = 1;
        }

        public void AppendFrom(MultiRasterizerModel multiRasterizerModel)
        {
            // Resets to the own model before appending, so repeated calls do not pile up; parent
            // models past the third are dropped.
            ModelsCount = 1;
            var models = multiRasterizerModel.RasterizerModels;
            for (var i = 0; i < multiRasterizerModel.ModelsCount && ModelsCount < MaxRasterizerModels; i++)
            {
                RasterizerModels[ModelsCount++] = models[i];
            }
        }

        public void Calculate()
        {
            // With no enabled scissor, WorldEnable stays false and WorldScissor stays Maximum.
            WorldEnable = false;
            WorldScissor = Maximum;
            for (var i = 0; i < ModelsCount; i++)
            {
                if (!RasterizerModels[i].ScissorEnable) continue;
                WorldEnable = true;
                // Each enabled scissor narrows the running intersection.
                RectangleF.Intersect(ref WorldScissor, ref RasterizerModels[i].WorldScissor, out WorldScissor);
            }
        }
    }
}
