using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
	using SlotCommon;

	/// <summary>
	/// Параметры слота Robin Hood.
	/// </summary>
	internal class RobinHoodSlotParams : SymbolIconsSlotParams
	{
		/// <summary>Свойства битывы слота.</summary>
		public RobinHoodReelParams Parameters { get; private set; }

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="RobinHoodSlotParams" />.
		/// </summary>
		/// <param name="parameters">Свойства битвы слота.</param>
		public RobinHoodSlotParams(RobinHoodReelParams parameters)
		{
			// Stored for CreateIconEnumerator, which passes it on with the grid sizes.
			Parameters = parameters;
		}
		/// <inheritdoc />
		public override IIconEnumerator CreateIconEnumerator()
		{
			return new RobinHoodIconEnumerator(SlotColumns, SlotRows, SuperSymbols, CorrectionFunc, Parameters);
		}
	}
}
