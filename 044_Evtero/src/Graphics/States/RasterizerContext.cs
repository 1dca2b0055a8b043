/*
 * Groups a rasterizer state with a scissor rectangle and a viewport as mutable fields. The
 * parameterless constructor leaves State null.
 */
namespace Evtero.Graphics.States
{
    public class RasterizerContext
    {
        public RasterizerState State;
        public Rectangle Scissor;
        public ViewPort ViewPort;

        public RasterizerContext()
        {
        }

        public RasterizerContext(RasterizerState state)
        {
            State = state;
        }
    }
}
