using System.Text;
using Slots.Common.Managers.TotalRewardSocial;

namespace ZALVETIA.Common.UserInterface.Popups.TotalRewardSocial
{
    /// <summary>
    /// Names the state that a tier label shows for a rewards-programme tier: the tier's name in
    /// lower case with underscores between its words (RoyalDiamond is "royal_diamond").
    /// </summary>
    public static class DralevoStatusToStateConverter
    {
        public static string ToStateString(DralevoStatusType statusType)
        {
            string name = statusType.ToString();
            StringBuilder state = new StringBuilder(name.Length + 4);
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]))
                {
                    state.Append('_');
                }
                state.Append(char.ToLowerInvariant(name[i]));
            }
            return state.ToString();
        }
    }
}
