/*
 * Tokenizer preset: base receives 2 plus Spaces, CrLf, Lf and Color recognizers, in order.
 */
namespace Evtero.Text
{
    public class SolidSpaceControlTokenizer : Tokenizer
    {
        public SolidSpaceControlTokenizer()
            : base(2, new ITokenRecognizer[]{ new SpacesRecognizer(), new CrLfRecognizer(), new LfRecognizer(), new ColorRecognizer() })
        {}
    }
}
