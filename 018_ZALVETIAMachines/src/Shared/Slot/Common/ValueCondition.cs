namespace ZALVETIA.Machines.Shared.Slot.Common
{
	/// <summary>
	/// Реализация условия с основе сигнала (без параметров)
	/// </summary>
	public class ValueCondition : ConditionBase
	{
		/// <summary>
		/// The value is fixed at construction, so this condition always gives the same answer.
		/// </summary>
		private readonly bool _value;

		/// <summary>
		/// Инициализация экземпляра условия
		/// </summary>
		public ValueCondition(bool value)
		{
			_value = value;
		}

		/// <summary>
		/// Истина ли условие
		/// </summary>
		/// <returns>Истина/Ложь</returns>
		public override bool IsSatisfied()
		{
			return _value;
		}
	}

	/// <summary>
	/// Реализация условия с основе сигнала (с одним параметром)
	/// </summary>
	public class ValueCondition<T> : ValueCondition, ICondition<T>
	{
		/// <summary>
		/// Инициализация экземпляра условия.
		/// </summary>
		public ValueCondition(bool value) : base(value)
		{
		}

		/// <summary>
		/// Истина ли условие
		/// </summary>
		/// <returns>Истина/Ложь</returns>
		public bool IsSatisfied(T arg)
		{
			// The argument is ignored; the result is the constant given to the constructor.
			return IsSatisfied();
		}
	}

	/// <summary>
	/// Реализация условия с основе сигнала (с двумя параметрами)
	/// </summary>
	public class ValueCondition<T1, T2> : ValueCondition, ICondition<T1, T2>
	{
		/// <summary>
		/// Инициализация экземпляра условия.
		/// </summary>
		public ValueCondition(bool value) : base(value)
		{
		}

		/// <summary>
		/// Истина ли условие
		/// </summary>
		/// <returns>Истина/Ложь</returns>
		public bool IsSatisfied(T1 arg1, T2 arg2)
		{
			// Both arguments are ignored; the answer is the same stored constant.
			return IsSatisfied();
		}
	}
}
