/*
 * Holds one leaderboard row's display values and an opened flag whose changes are announced
 * through an event.
 */
using System;
using Evtero;

namespace ZALVETIA.Common.UserInterface.Contests.Data
{
	public class ContestRankItemData
	{
		private readonly Func<Size, string> _avatarUriFunc;
		/// <summary>
		/// Starts with an empty handler, so OpenedChanged can be raised without a null check even
		/// when nobody has subscribed.
		/// </summary>
		public event Action<ContestRankItemData> OpenedChanged = _ => { };

		public ContestRankItemData(string name, long points, long prize, int rank, Func<Size, string> avatarUriFunc, bool isPlayer, bool isSa, int builtinAvatarIndex, long userId, string userSnId, string userProfileAvatarId)
		{
			_avatarUriFunc = avatarUriFunc;
			UserProfileAvatarId = userProfileAvatarId;
			// The name becomes "Me" only when the row is both the player and standalone; for
			// example, isPlayer true with isSa false keeps the given name.
			Name = isPlayer & isSa ? "Me" : name;
			Points = points;
			Prize = prize;
			Rank = rank;
			IsPlayer = isPlayer;
			IsStandalonePlayer = isSa;
			BuiltinAvatarIndex = builtinAvatarIndex;
			UserId = userId;
			UserSnId = userSnId;
		}

		public bool IsOpened { get; set; }
		public string UserProfileAvatarId { get; private set; }

		/// <summary>
		/// Raises OpenedChanged only on an actual change; assigning IsOpened directly skips the
		/// event.
		/// </summary>
		public void SetOpened(bool opened)
		{
			if (IsOpened != opened)
			{
				IsOpened = opened;
				OpenedChanged(this);
			}
		}

		public string Name { get; }
		public long Points { get; }
		public long Prize { get; }
		public int Rank { get; }
		public long UserId { get; }
		public string UserSnId { get; }

		public string GetAvatarUri(Size size)
		{
			if (IsStandalonePlayer)
			{
				return null;
			}

			return _avatarUriFunc(size);
		}

		public bool IsPlayer { get; }
		public bool IsStandalonePlayer { get; }
		public int BuiltinAvatarIndex { get; set; }
	}
}
