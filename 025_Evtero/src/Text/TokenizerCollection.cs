using Evtero.Utils;

namespace Evtero.Text
{
    /// <summary>
    /// The tokenizers by their IntType: solid and split, each also with colour markup. Entries 4
    /// and 5 (which the V3 text-block builders ask for) have no tokenizer in the code and stay empty.
    /// </summary>
    public class TokenizerCollection : AbstractItemArray<AbstractTokenizer>
    {
        public const int SolidTokenizer = 0;
        public const int SplitTokenizer = 1;
        public const int SolidSpaceControlTokenizer = 2;
        public const int SplitSpaceControlTokenizer = 3;

        public TokenizerCollection(int size = 6) : base(size)
        {
            Set(new Text.SolidTokenizer());
            Set(new Text.SplitTokenizer());
            Set(new Text.SolidSpaceControlTokenizer());
            Set(new Text.SplitSpaceControlTokenizer());
        }

        public static AbstractItemArray<AbstractTokenizer> DefaultTokenizer = new TokenizerCollection();
    }
}
