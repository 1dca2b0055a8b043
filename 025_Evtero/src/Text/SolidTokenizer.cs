namespace Evtero.Text
{
    /// <summary>
    /// Splits text at line breaks; a run of spaces stays one token, so words are laid out whole
    /// (the tokenizer of the solid-token markup).
    /// </summary>
    public class SolidTokenizer : Tokenizer
    {
        public SolidTokenizer()
            : base(TokenizerCollection.SolidTokenizer, new ITokenRecognizer[] { new SpacesRecognizer(), new CrLfRecognizer(), new LfRecognizer() })
        {
        }
    }
}
