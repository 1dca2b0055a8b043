/*
 * Tokenizer preset: base receives 3 plus Space, CrLf, Lf and Color recognizers, in order.
 */
namespace Evtero.Text
{
    public class SplitSpaceControlTokenizer : Tokenizer
    {
        public SplitSpaceControlTokenizer()
            : base(3, new ITokenRecognizer[] { new SpaceRecognizer(), new CrLfRecognizer(), new LfRecognizer(), new ColorRecognizer() })
        { }
    }
}
