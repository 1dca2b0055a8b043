/*
 * Hands out integer ids for the 2D model types through a Type2Int instance, with one RegisterType
 * call per type in the constructor. Model classes read their IntType from the shared
 * DefaultModelsRegistrator, and ModelsCount reports that instance's Type2Int.LastFreeId.
 */
using Evtero.Utils;

namespace Evtero.Models
{
    public class ModelsRegistrator
    {
        /// <summary>
        /// Created during static initialisation; the static IntType field of each model class reads
        /// its id from this instance.
        /// </summary>
        public static ModelsRegistrator DefaultModelsRegistrator = new ModelsRegistrator();
        public readonly int ColorCorrectionModelTypeInt;
        public readonly int MaskModelTypeInt;
        public readonly int MultiMaskModelTypeInt;
        public readonly int SoundModelTypeInt;
        public readonly int TransformModelTypeInt;
        public readonly int VertexColorModelTypeInt;
        public readonly int MultiRasterizerModelTypeInt;
        public readonly int TimeScaleModelTypeInt;
        public readonly int ProjectionModelTypeInt;

        protected readonly Type2Int
            Type2Int = new Type2Int();


        /// <summary>
        /// Protected, so other code reaches the ids through the default instance or a subclass; the
        /// ids follow the order of the RegisterType calls below, so reordering them renumbers the
        /// types.
        /// </summary>
        protected ModelsRegistrator()
        {
            TransformModelTypeInt = Type2Int.RegisterType<TransformModel>();
            ColorCorrectionModelTypeInt = Type2Int.RegisterType<ColorCorrectionModel>();
            MaskModelTypeInt = Type2Int.RegisterType<MaskModel>();
            MultiMaskModelTypeInt = Type2Int.RegisterType<MultiMaskModel>();
            SoundModelTypeInt = Type2Int.RegisterType<SoundModel>();
            VertexColorModelTypeInt = Type2Int.RegisterType<VertexColorModel>();
            MultiRasterizerModelTypeInt = Type2Int.RegisterType<MultiRasterizerModel>();
            TimeScaleModelTypeInt = Type2Int.RegisterType<TimeScaleModel>();
            ProjectionModelTypeInt = Type2Int.RegisterType<ProjectionModel>();
        }

        public int ModelsCount
        {
            get { return Type2Int.LastFreeId; }
        }
    }
}
