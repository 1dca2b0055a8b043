namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// Reveals what is drawn up to an edge value along a mask texture (Evtero.Core.cs holds the
    /// drawing part). The registrator numbers are set by its static constructor there.
    /// </summary>
    public partial class EdgeMask
    {
        public static readonly uint InterfaceMask;
        public static readonly int IntType;

        private Texture2D _texture;
        private DefaultProgramParams _parameters;

        public EdgeMask(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
            Enable = true;
        }

        /// <summary>
        /// While false the mask is not applied and the program draws as plain.
        /// </summary>
        public bool Enable { get; set; }

        public Texture2D Texture => _texture;

        float IEdgeMask.Edge
        {
            get => _parameters.Factor;
            set => Edge = value;
        }

        float IEdgeMask.SmoothStep
        {
            get => _parameters.SmoothStep;
            set => SmoothStep = value;
        }
    }
}
