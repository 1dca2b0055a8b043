/*
 * Input layout built from a layout description and a program, both handed unchanged to the base;
 * losing or regaining the context triggers nothing here.
 */
namespace Evtero.Graphics.NullGraphics
{
    public class NullInputLayout : VertexLayout.InputLayout
    {
        public NullInputLayout(VertexLayout.LayoutDescription description, AbstractProgram program)
            : base(description, program)
        {
        }

        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
        }
    }
}
