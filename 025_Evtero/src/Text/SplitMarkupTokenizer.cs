namespace Evtero.Text
{
    /// <summary>
    /// Tokenizer preset in which each space is its own token, alongside CRLF, LF and the markup
    /// tags of colour, font, size and stroke (the text blocks of scene data).
    /// </summary>
    public class SplitMarkupTokenizer : Tokenizer
    {
        public SplitMarkupTokenizer()
            : base(TokenizerCollection.SplitMarkupTokenizer, new ITokenRecognizer[] { new SpaceRecognizer(), new CrLfRecognizer(), new LfRecognizer(), new ColorRecognizer(), new FontRecognizer(), new SizeRecognizer(), new StrokeRecognizer() })
        { }
    }
}
