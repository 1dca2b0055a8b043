using System;
using Evtero;

namespace Slots.Common
{
    /// <summary>
    /// The signed-in user as the games show them: the first name and the address of the user's picture of a size
    /// (empty and none until the host sets them; no answer of the servers in this program carries either).
    /// </summary>
    public class UserInfo
    {
        public string FirstName { get; set; } = string.Empty;

        /// <summary>The address of the user's picture of the size asked, as a jackpot winner's avatar is given; null for none.</summary>
        public Func<Size, string> PictureUri { get; set; }
    }
}
