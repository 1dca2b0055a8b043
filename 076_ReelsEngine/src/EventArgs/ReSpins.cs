/*
 * Event argument types for re-spin states; every nested class holds a maximum and a current
 * re-spin amount from Base, and only Start and Last carry an Awaiter as IAwaitEvent, with Last
 * adding a win amount that defaults to 0.
 */
namespace ReelsEngine.EventArgs
{
	public class ReSpins
	{
		public ReSpins()
		{ }

		public class Base
		{
			public int ReSpinsAmount { get; }

			public int MaxReSpinAmount { get; }

			/// <summary>
			/// Takes the maximum before the amount, the reverse of the order in which the
			/// properties are declared.
			/// </summary>
			protected Base(int maxReSpinAmount, int reSpinsAmount)
			{
				MaxReSpinAmount = maxReSpinAmount;
				ReSpinsAmount = reSpinsAmount;
			}
		}

		public class Start : Base, IAwaitEvent
		{
			public Awaiter Awaiter { get; private set; }

			public Start(Awaiter awaiter, int maxReSpinAmount, int reSpinsAmount)
				: base(maxReSpinAmount, reSpinsAmount)
			{
				Awaiter = awaiter;
			}
		}

		public class Recovery : Base
		{
			public Recovery(int maxReSpinAmount, int reSpinsAmount) : base(maxReSpinAmount, reSpinsAmount) { }
		}

		public class Last : Base, IAwaitEvent
		{
			public Awaiter Awaiter { get; }

			public double WinAmount { get; }

			public Last(Awaiter awaiter, int maxReSpinAmount, int reSpinsAmount, double winAmount = 0)
				: base(maxReSpinAmount, reSpinsAmount)
			{
				Awaiter = awaiter;
				WinAmount = winAmount;
			}
		}

		public class End : Base
		{
			public End(int maxReSpinAmount, int reSpinsAmount) : base(maxReSpinAmount, reSpinsAmount) { }
		}
	}
}
