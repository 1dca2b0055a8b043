using System;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
	/// <summary>
	/// Определяет интерфейс проверяемого условия
	/// </summary>
	public interface IObservableCondition : ICondition
	{
		/// <summary>
		/// Происходит при изменении статуса условия
		/// </summary>
		event Action<bool> Changed;
	}

	/// <summary>
	/// Определяет интерфейс проверяемого условия
	/// </summary>
	public interface IObservableCondition<in T> : ICondition<T>
	{
		/// <summary>
		/// Происходит при изменении статуса условия
		/// </summary>
		event Action<bool> Changed;
	}
}
