/*
 * Splits text into tokens by trying the recognizers in order at each position; the first one that
 * returns a token wins. The text between recognized tokens becomes TextToken runs. Null or empty
 * input gives an empty list.
 */
using System.Collections.Generic;


namespace Evtero.Text
{

  public class Tokenizer : AbstractTokenizer
  {
    private readonly ITokenRecognizer[] _recognizers;
    
    protected Tokenizer(int type, ITokenRecognizer[] recognizers) : base(type)
    {
      this._recognizers = recognizers;
    }

    public override IReadOnlyList<Token> Tokenize(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return new List<Token>();
      }
      List<Token> tokens = new List<Token>(text.Length);
      int textStart = 0;
      int i = 0;
      while (i < text.Length)
      {
        int k = 0;
        int stepLen = i;
        Token token = null;
        // Each recognizer returns the index after its match; if none matches, the scan moves one
        // character. For "ab\r\n" this gives TextToken "ab" and then one line-break token.
        while (token == null && k < _recognizers.Length)
        {
          stepLen = _recognizers[k++].TryRecognize(text, i, out token);
        }
        if (token != null) 
        {
          if (textStart < i)
          {
            tokens.Add(new TextToken(text.Substring(textStart, i - textStart)));
          }
          tokens.Add(token);
          i = stepLen;
          textStart = stepLen;
        } 
        else 
        {
          i++;
        }
      }
      if (textStart < i)
      {
        tokens.Add(new TextToken(text.Substring(textStart, i - textStart)));
      }
      return tokens;
    }
  }
}
