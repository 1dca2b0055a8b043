using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// The mini games' sums: the finish popup's formula (as MiniGamePlugin's finish screen writes it, factors by " x ",
    /// then " = " and the win) and the win of the picks a restored game replays.
    /// </summary>
    public static class BonusHelper
    {
        /// <summary>The win as the times it is of the bet: a win of 5000 on 100 gives "50 x 100 = 5,000".</summary>
        public static string GetFinishFormula(double totalWin, double bet)
        {
            return Format(bet != 0 ? totalWin / bet : 0, bet, totalWin);
        }

        /// <summary>The win as the product of the two factors given: (600, 100, 6) gives "100 x 6 = 600".</summary>
        public static string GetFinishFormula(double totalWin, double first, double second)
        {
            return Format(first, second, totalWin);
        }

        /// <summary>
        /// What the restored picks won: one value a pick, in pick order, when there are as many values as picks; else
        /// the values are the board's, each pick's at the position it chose.
        /// </summary>
        public static int GetTotalWinByUserChoices(List<int> choices, List<int> values)
        {
            if (choices == null || values == null)
            {
                return 0;
            }
            return choices.Count == values.Count ? values.Sum() : choices.Sum(choice => values[choice]);
        }

        private static string Format(double first, double second, double totalWin)
        {
            return StringFormater.StringSeparatedByCommaFromNumber(first) + " x " +
                StringFormater.StringSeparatedByCommaFromNumber(second) + " = " +
                StringFormater.StringSeparatedByCommaFromNumber(totalWin);
        }
    }
}
