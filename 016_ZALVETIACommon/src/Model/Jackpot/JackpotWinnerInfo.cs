using System;
using Evtero;

namespace ZALVETIA.Common.Model.Jackpot
{
    /// <summary>
    /// A jackpot winner as the winners' ticker shows it: who won, on which machine, how much, and where the
    /// avatar of a given size is loaded from.
    /// </summary>
    public class JackpotWinnerInfo
    {
        private readonly Func<Size, string> _avatarUriFunc;

        public JackpotWinnerInfo(string firstName, string machineName, long prize, Func<Size, string> avatarUriFunc)
        {
            FirstName = firstName;
            MachineName = machineName;
            Prize = prize;
            _avatarUriFunc = avatarUriFunc;
        }

        public string FirstName { get; }

        public string MachineName { get; }

        public long Prize { get; }

        /// <summary>Null when the winner has no remote avatar.</summary>
        public string GetAvatarUri(Size size)
        {
            return _avatarUriFunc?.Invoke(size);
        }
    }
}
