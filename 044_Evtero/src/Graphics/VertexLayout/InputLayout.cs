/*
 * Pairs a vertex layout description with the program it feeds; the graphics device is taken from
 * the program, so program cannot be null.
 */
namespace Evtero.Graphics.VertexLayout
{
    public abstract class InputLayout : GraphicsObject
    {
        public readonly LayoutDescription Description;
        public readonly AbstractProgram Program;

        protected InputLayout(LayoutDescription description, AbstractProgram program)
            : base(program.GraphicsDevice)
        {
            Description = description;
            Program = program;
        }
    }
}
