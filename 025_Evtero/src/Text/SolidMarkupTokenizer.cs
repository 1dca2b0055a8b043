namespace Evtero.Text
{
    /// <summary>
    /// Tokenizer preset in which a run of spaces becomes one token, alongside CRLF, LF and the
    /// markup tags of colour, font, size and stroke.
    /// </summary>
    public class SolidMarkupTokenizer : Tokenizer
    {
        public SolidMarkupTokenizer()
            : base(TokenizerCollection.SolidMarkupTokenizer, new ITokenRecognizer[] { new SpacesRecognizer(), new CrLfRecognizer(), new LfRecognizer(), new ColorRecognizer(), new FontRecognizer(), new SizeRecognizer(), new StrokeRecognizer() })
        { }
    }
}
