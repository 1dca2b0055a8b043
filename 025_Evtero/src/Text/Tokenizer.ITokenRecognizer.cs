namespace Evtero.Text
{
	/// <summary>
	/// Interface for token recognizers.
	/// 
	/// pre: 0 <= start
	/// pre: start < text.Length
	/// post: -1 <= return
	/// post: return < text.Length
	/// post: return &lt; 0 &lt;=&gt; no match
	/// post: return &gt;= 0 &lt;=&gt; match
	/// post: return &gt;= 0 &lt;=&gt; token != null
	/// </summary>
	public interface ITokenRecognizer
	{
		/// <summary>
		/// Returns -1 and a null token when there is no match. On a match the result is at least 0
		/// and the token is set.
		/// </summary>
		int TryRecognize(string text, int start, out Token token);
	}
}
