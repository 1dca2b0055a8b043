/*
 * Maps random-wild icon ids to their replacement ids using one static table of inclusive ranges:
 * 13 goes to 25, 14 to 26, and 15 through 23 to 12.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot142.RandomWild
{
    internal class Slot142IconReplaceRule : IIconReplaceRule
    {
        private static readonly List<Slot142IconReplaceRule> RandomWildReplaceRules = new List<Slot142IconReplaceRule>
        {
            new Slot142IconReplaceRule {StartIconId = 13, EndIconId = 13, ReplaceIconId = 25},
            new Slot142IconReplaceRule {StartIconId = 14, EndIconId = 14, ReplaceIconId = 26},
            new Slot142IconReplaceRule {StartIconId = 15, EndIconId = 23, ReplaceIconId = 12}
        };

        /// <summary>
        /// Instance fields serve only as table rows; both methods consult the static table, never
        /// the receiving instance's own fields.
        /// </summary>
        public int StartIconId;
        public int EndIconId;
        public int ReplaceIconId;

        public bool IsRandomWildIcon(int iconId)
        {
            return RandomWildReplaceRules.Any(x => iconId>=x.StartIconId && iconId<=x.EndIconId);
        }

        public int GetReplacedWildIcon(int iconId)
        {
            // The first matching range wins, and ids outside every range come back unchanged. For
            // example, 20 yields 12 and 5 yields 5.
            var rule = RandomWildReplaceRules.FirstOrDefault(x => iconId>=x.StartIconId && iconId<=x.EndIconId);
            if (rule==null)
            {
                return iconId;
            }
            return rule.ReplaceIconId;
        }
    }
}
