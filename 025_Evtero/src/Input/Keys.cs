namespace Evtero.Input
{
	/// <summary>
	/// The keys the engine tells apart; platforms map their key codes to these, and any other key
	/// to Unknown.
	/// </summary>
	public enum Keys
	{
		Unknown,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
		Space,
		Tab,
		Enter,
		Escape,
		Del,
		ForwardDel,
		Left,
		Right,
		Up,
		Down,
		Home,
		End,
		PageUp,
		PageDown,
		Minus,
		Plus
	}
}
