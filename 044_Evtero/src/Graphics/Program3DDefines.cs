/*
 * Define bits for 3D program variants, all shifted from CommonDefines.User so they sit above the
 * common flags.
 */
namespace Evtero.Graphics
{
    public static class Program3DDefines
    {
        public const ulong DiffuseColor = CommonDefines.User << 0;
        public const ulong SpecularColor = CommonDefines.User << 1;
        public const ulong AmbientColor = CommonDefines.User << 2;
        public const ulong Specular = CommonDefines.User << 3;
        public const ulong NormalMap = CommonDefines.User << 4;
        public const ulong SpecularColorMap = CommonDefines.User << 5;

        /// <summary>
        /// Five separate point-light bits, User &lt;&lt; 6 through User &lt;&lt; 10, one per light.
        /// </summary>
        public const ulong PointLight1 = CommonDefines.User << 6;
        public const ulong PointLight2 = CommonDefines.User << 7;
        public const ulong PointLight3 = CommonDefines.User << 8;
        public const ulong PointLight4 = CommonDefines.User << 9;
        public const ulong PointLight5 = CommonDefines.User << 10;

        public const ulong ASamplerCube = CommonDefines.User << 11;
        public const ulong ReflectionMap = CommonDefines.User << 12;

        /// <summary>
        /// The highest bit used here is User &lt;&lt; 13, which equals 1 &lt;&lt; 26.
        /// </summary>
        public const ulong DirectionLight = CommonDefines.User << 13;
    }
}
