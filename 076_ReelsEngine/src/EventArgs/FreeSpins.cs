/*
 * Event argument types for free-spin states, grouped as nested classes. Start, Recovery and
 * UpdateCount share the current, total and amount values held by Base. Start and End also carry an
 * Awaiter through IAwaitEvent. Start, Recovery and End expose a settable mode id through
 * IFreeSpinMode.
 */
namespace ReelsEngine.EventArgs
{
	public class FreeSpins
	{
		public FreeSpins()
		{ }

		public interface IFreeSpinMode
		{
			int FreeSpinModeId { set; get; }
		}

		/// <summary>
		/// Carries an Awaiter, a count, a flag and a mode id, but implements neither IAwaitEvent
		/// nor IFreeSpinMode.
		/// </summary>
		public class OldFreeSpins
		{
			public readonly long Count;
			public bool FreeSpin;
			public int FreeSpinModeId { get; set; }
			public Awaiter Awaiter { get; }

			public OldFreeSpins(Awaiter awaiter, long count, bool freeSpin, int freeSpinModeId)
			{
				this.Awaiter = awaiter;
				Count = count;
				FreeSpin = freeSpin;
				FreeSpinModeId = freeSpinModeId;
			}
		}

		public class Base
		{
			public int CurrentFreeSpins { get; }

			public int TotalFreeSpins { get; }
			public double FreeSpinsAmount { get; }

			protected Base(int currentFreeSpins, int totalFreeSpins, double freeSpinsAmount)
			{
				CurrentFreeSpins = currentFreeSpins;
				TotalFreeSpins = totalFreeSpins;
				FreeSpinsAmount = freeSpinsAmount;
			}
		}

		public class Recovery : Base, IFreeSpinMode
		{
			public int FreeSpinModeId { get; set; }

			public int IncreasingFreeSpinMultiplier { get; set; }

			public Recovery(int currentFreeSpins, int totalFreeSpins, double freeSpinsAmount, int freeSpinModeId, int increasingFreeSpinMultiplier)
				: base(currentFreeSpins, totalFreeSpins, freeSpinsAmount)
			{
				FreeSpinModeId = freeSpinModeId;
				IncreasingFreeSpinMultiplier = increasingFreeSpinMultiplier;
			}
		}

		public class Start : Base, IFreeSpinMode, IAwaitEvent
		{
			public Awaiter Awaiter { get; }

			public int FreeSpinModeId { get; set; }

			/// <summary>
			/// freeSpinsAmount arrives here as an Int32 and is widened to the double held by Base.
			/// </summary>
			public Start(Awaiter awaiter, int currentFreeSpins, int totalFreeSpins, int freeSpinsAmount, int freeSpinModeId)
				: base(currentFreeSpins, totalFreeSpins, freeSpinsAmount)
			{
				Awaiter = awaiter;
				FreeSpinModeId = freeSpinModeId;
			}
		}

		/// <summary>
		/// Does not derive from Base, so it has a total but no current count or amount.
		/// </summary>
		public class End : IFreeSpinMode, IAwaitEvent
		{
			public Awaiter Awaiter { get; }
			public double WinAmount { get; }

			public int TotalFreeSpins { get; }

			public int FreeSpinModeId { get; set; }

			public End(Awaiter awaiter, double winAmount, int totalFreeSpins, int freeSpinModeId)
			{
				Awaiter = awaiter;
				WinAmount = winAmount;
				TotalFreeSpins = totalFreeSpins;
				FreeSpinModeId = freeSpinModeId;
			}
		}

		public class UpdateCount : Base
		{
			public int IncreasingFreeSpinMultiplier { get; }

			/// <summary>
			/// The amount is derived as total minus current: current 3 and total 10 give 7. The
			/// multiplier defaults to 0.
			/// </summary>
			public UpdateCount(int currentFreeSpins, int totalFreeSpins, int increasingFreeSpinMultiplier = 0) :
				base(currentFreeSpins, totalFreeSpins, totalFreeSpins - currentFreeSpins)
			{
				IncreasingFreeSpinMultiplier = increasingFreeSpinMultiplier;
			}
		}
	}
}
