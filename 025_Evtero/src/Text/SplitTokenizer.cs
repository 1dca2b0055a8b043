namespace Evtero.Text
{
    /// <summary>
    /// Splits text at line breaks and at every space (the tokenizer of the split-token markup).
    /// </summary>
    public class SplitTokenizer : Tokenizer
    {
        public SplitTokenizer()
            : base(TokenizerCollection.SplitTokenizer, new ITokenRecognizer[] { new SpaceRecognizer(), new CrLfRecognizer(), new LfRecognizer() })
        {
        }
    }
}
