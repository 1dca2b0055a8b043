/*
 * Holds a center and an edge value in one parameter block. Begin uploads that block to program
 * type 7 together with the defines of the slot 0 texture, and Equals compares the two values.
 */
namespace Evtero.Graphics.Effects
{
    public class Occlusion : Effect, IOcclusion
    {
        private OcclusionParameters _parameters;

        public Occlusion(RenderSupport renderSupport) : base(renderSupport, 0, 0)
        {
            // Edge stays at 0.99 until it is set.
            _parameters.Edge = 0.99f;
        }

        public Vector2D Center
        {
            get => _parameters.Center;
            set => _parameters.Center = value;
        }

        public float Edge
        {
            get => _parameters.Edge;
            set => _parameters.Edge = value;
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var texture = context.Textures[0];
            AbstractProgram program = GetProgram(7, (texture?.ProgramDefines ?? 2ul) | defs);
            // The block is handed to the context on each Begin, so set Center and Edge before
            // calling it.
            context.SetData(program, ref _parameters);
            return program;
        }

        public override void End(IDeviceContext context)
        {
        }

        public override bool Equals(Effect other)
        {
            Occlusion effect = other as Occlusion;
            return effect != null &&
                   Vector2D.Equals(ref _parameters.Center, ref effect._parameters.Center) &&
                   _parameters.Edge == effect._parameters.Edge;
        }
    }
}
