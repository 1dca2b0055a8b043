namespace Evtero.Models
{
    public abstract class AbstractLightModel : AbstractModel
    {
        public readonly int IntType;

        protected AbstractLightModel(int intType)
        {
            IntType = intType;
        }
    }

    public class PointLightModel : AbstractLightModel
    {
        public Vector3D Position;

        /// <summary>
        /// Colour and attenuation for effects that take a full point light; Position above is what
        /// the multi-light effect reads.
        /// </summary>
        public Graphics.Effects.PointLightParameters Parameters;

        /// <summary>
        /// IntType here is the static field of this class, evaluated before the base constructor.
        /// </summary>
        public PointLightModel() : base(IntType)
        {
        }


        public static readonly int IntType = ModelsRegistrator3D.DefaultModelsRegistrator.PointLightModelIntType;
    }

    public class DirectionLightModel : AbstractLightModel
    {
        public Vector3D Direction;

        public DirectionLightModel() : base(IntType)
        {
        }

        public static readonly int IntType = ModelsRegistrator3D.DefaultModelsRegistrator.DirectionLightModelIntType;
    }
}
