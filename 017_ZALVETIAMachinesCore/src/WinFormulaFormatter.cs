/*
 * Builds a display formula that divides the total win back into its factors. For example, totalWin
 * 50 and bet 10 give a leading factor of 5, and adding multiplier 2 gives 2.5. Each number is
 * formatted by ToCommaSeparatedString.
 */
using Evtero.Ext;
using Evtero.Utils;

namespace ZALVETIA.Machines.Core
{
	public class WinFormulaFormatter
	{
		public static string GetFinishFormula(double totalWin, double bet)
		{
			double value = totalWin / bet;
			return string.Format("{0} x {1} = {2}", value.ToCommaSeparatedString(), bet.ToCommaSeparatedString(), totalWin.ToCommaSeparatedString());
		}

		public static string GetFinishFormula(double totalWin, double bet, int multiplier)
		{
			double value = totalWin / (bet * multiplier);
			return string.Format("{0} x {1} x {2} = {3}", value.ToCommaSeparatedString(), bet.ToCommaSeparatedString(), multiplier.ToCommaSeparatedString(), totalWin.ToCommaSeparatedString());
		}
	}
}
