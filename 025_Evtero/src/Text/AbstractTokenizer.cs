/*
 * Base tokenizer: forwards its integer type code to AbstractItem and leaves splitting a string
 * into Tokens to subclasses.
 */
using System.Collections.Generic;
using Evtero.Text;
using Evtero.Utils;

namespace Evtero.Text
{
    public abstract class AbstractTokenizer : AbstractItem
    {
        protected AbstractTokenizer(int type)
            : base(type)
        {
        }

        public abstract IReadOnlyList<Token> Tokenize(string text);
    }
}
