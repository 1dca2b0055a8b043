namespace ZALVETIA.Common.Model.Pachinko
{
	/// <summary>
	/// There are no explicit numbers here, so reordering the members changes their values.
	/// </summary>
	public enum PachinkoOpeningType
	{
		/// <summary>
		/// Обычный старт за тикеты.
		/// </summary>
		ForTickets,
		/// <summary>
		///  Повторная игра за деньги.
		/// </summary>
		Replay,
		/// <summary>
		/// Тизер перед Replay Free Spin.
		/// </summary>
		Teaser
	}
}
