using Evtero.Utils;

namespace Evtero.Text
{
    /// <summary>
    /// The tokenizers by their IntType: solid and split, each also with colour markup, and with the
    /// full markup (colour, font, size, stroke) that the V3 text-block builders ask for.
    /// </summary>
    public class TokenizerCollection : AbstractItemArray<AbstractTokenizer>
    {
        public const int SolidTokenizer = 0;
        public const int SplitTokenizer = 1;
        public const int SolidSpaceControlTokenizer = 2;
        public const int SplitSpaceControlTokenizer = 3;
        public const int SolidMarkupTokenizer = 4;
        public const int SplitMarkupTokenizer = 5;

        public TokenizerCollection(int size = 6) : base(size)
        {
            Set(new Text.SolidTokenizer());
            Set(new Text.SplitTokenizer());
            Set(new Text.SolidSpaceControlTokenizer());
            Set(new Text.SplitSpaceControlTokenizer());
            Set(new Text.SolidMarkupTokenizer());
            Set(new Text.SplitMarkupTokenizer());
        }

        public static AbstractItemArray<AbstractTokenizer> DefaultTokenizer = new TokenizerCollection();
    }
}
