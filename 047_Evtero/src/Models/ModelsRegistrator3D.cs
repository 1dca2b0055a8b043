/*
 * Hands out integer ids for the 3D model types (view, lights, material) through its own Type2Int
 * instance, separate from the one the 2D registrator holds. Ids are taken in the order of the
 * constructor's calls, and ModelsCount reports that instance's LastFreeId.
 */
using Evtero.Utils;

namespace Evtero.Models
{
    public class ModelsRegistrator3D
    {
        public static ModelsRegistrator3D DefaultModelsRegistrator = new ModelsRegistrator3D();
        public readonly int ViewModelIntType;
        public readonly int PointLightModelIntType;
        public readonly int DirectionLightModelIntType;
        public readonly int MultiLightModelTypeInt;
        // The single-light models' and material's ids (registered after the others, so those
        // keep their numbers).
        public readonly int SpotLightModelIntType;
        public readonly int MaterialModelTypeInt;

        protected readonly Type2Int
            Type2Int = new Type2Int();


        /// <summary>
        /// Spot light and material are registered last, which the comment on their fields relies
        /// on; inserting a call earlier would renumber every type registered after it.
        /// </summary>
        protected ModelsRegistrator3D()
        {
            ViewModelIntType = Type2Int.RegisterType<ViewModel>();
            PointLightModelIntType = Type2Int.RegisterType<PointLightModel>();
            DirectionLightModelIntType = Type2Int.RegisterType<DirectionLightModel>();
            MultiLightModelTypeInt = Type2Int.RegisterType<MultiLightModel>();
            SpotLightModelIntType = Type2Int.RegisterType<SpotLightModel>();
            MaterialModelTypeInt = Type2Int.RegisterType<MaterialModel>();
        }

        public int ModelsCount
        {
            get { return Type2Int.LastFreeId; }
        }
    }
}
