namespace ZALVETIA.Machines.Shared.Slot.ReelNetAPI
{
	/// <summary>
	/// Определяет предоставляемые методы провайдера нетапи
	/// </summary>
	public interface IResponseProvider<T> where T : class
	{
		/// <summary>
		/// Текущйи ответ бекэнда
		/// </summary>
		T Current { get; }

		/// <summary>
		/// Предыдущий ответ бекэнда
		/// </summary>
		T Previous { get; }
	}
}
