namespace ZALVETIA.Machines.Shared.Slot.Common
{
	/// <summary>
	/// Определяет интерфейс условия (без параметров)
	/// </summary>
	public interface ICondition : IConditionBase
	{
		/// <summary>
		/// Истинно ли условие
		/// </summary>
		/// <returns>Истина/Ложь</returns>
		bool IsSatisfied();
	}

	/// <summary>
	/// Определяет интерфейс условия (с одним параметром)
	/// </summary>
	public interface ICondition<in T> : IConditionBase
	{
		/// <summary>
		/// Истинно ли условие
		/// </summary>
		/// <returns>Истина/Ложь</returns>
		bool IsSatisfied(T arg);
	}
	/// <summary>
	/// Two-argument condition. Both arguments are contravariant, so a condition on base types can
	/// serve derived ones.
	/// </summary>
	public interface ICondition<in T1, in T2> : IConditionBase
	{
		/// <summary>
		/// Истинно ли условие
		/// </summary>
		/// <returns>Истина/Ложь</returns>
		bool IsSatisfied(T1 arg1, T2 arg2);
	}
}
