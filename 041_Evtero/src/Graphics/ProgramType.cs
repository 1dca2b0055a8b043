namespace Evtero.Graphics
{
    /// <summary>
    /// The program type numbers that effects ask the program factory for (see ProgramTypes).
    /// </summary>
    public static class ProgramType
    {
        public const int Base = ProgramTypes.Base;
        public const int Uber = ProgramTypes.Default;
        public const int Hue = ProgramTypes.Hue;
    }

    /// <summary>
    /// Sampling defines an effect uses when slot 0 holds no texture: vertex colour only.
    /// </summary>
    public static class TextureProgramDefine
    {
        public const ulong Nearest = CommonDefines.Coloring;
    }
}
