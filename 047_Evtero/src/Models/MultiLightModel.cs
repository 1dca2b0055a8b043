namespace Evtero.Models
{
    /// <summary>
    /// Holds up to eight point lights and one optional directional light for a node.
    /// </summary>
    public class MultiLightModel : AbstractModel
    {
        public static readonly int IntType = ModelsRegistrator3D.DefaultModelsRegistrator.MultiLightModelTypeInt;
        public const int MaxLightModels = 8;

        public readonly PointLightModel[] LightModels = new PointLightModel[MaxLightModels];
        public DirectionLightModel DirectionLightModel;
        public int ModelsCount;


        /// <summary>
        /// Lights past the limit are dropped silently.
        /// </summary>
        public void AddPointLight(PointLightModel lightModel)
        {
            if (ModelsCount >= MaxLightModels)
                return;
            LightModels[ModelsCount++] = lightModel;
        }

        public void AddDirectionLight(DirectionLightModel lightModel)
        {
            DirectionLightModel = lightModel;
        }

        /// <summary>
        /// The directional light of a pod scene; used when no DirectionLightModel is set.
        /// </summary>
        public DirectionalLightModel DirectionalLightModel;

        /// <summary>
        /// Spot lights of a pod scene, kept for effects that take them; the multi-light effect has
        /// no spot lights.
        /// </summary>
        public readonly SpotLightModel[] SpotLightModels = new SpotLightModel[MaxLightModels];
        public int SpotModelsCount;

        public void Add(PointLightModel lightModel) => AddPointLight(lightModel);

        public void Add(DirectionalLightModel lightModel)
        {
            DirectionalLightModel = lightModel;
        }

        public void Add(SpotLightModel lightModel)
        {
            if (SpotModelsCount >= MaxLightModels)
                return;
            SpotLightModels[SpotModelsCount++] = lightModel;
        }
    }
}
