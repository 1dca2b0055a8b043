using System;
using System.Collections.Generic;
using Slots.Common.API.Model.LobbyService.Games;

namespace ZALVETIA.Common.Model.Plugins
{
	/// <summary>
	/// The lobby's machines as the server's games info names them: which there are, which is
	/// featured, which are available and which the user's level still locks.
	/// </summary>
	public class PluginsManager : IPluginsManager
	{
		/// <summary>
		/// The user's level; a machine whose unlock level is above it is locked. The host sets it
		/// as the user levels up.
		/// </summary>
		public int UserLevel { get; set; }

		public GameType RootGame { get; private set; }

		public List<GameSubType> Games => RootGame != null ? RootGame.gameSubTypes : new List<GameSubType>();

		public GameSubType GetFeaturedMachine()
		{
			return Games.Find(g => g.featureGame);
		}

		public GameSubType GetMachineWithTallIcon()
		{
			throw new NotSupportedException("The games info names no machine with a tall icon.");
		}

		public GameSubType GetGameInfo(int gameSubTypeId)
		{
			return Games.Find(g => g.gameSubTypeId == gameSubTypeId);
		}

		/// <summary>
		/// The elite machine is the one open to VIP users.
		/// </summary>
		public GameSubType GetEliteMachine()
		{
			return Games.Find(g => g.vipEnabled);
		}

		public int GetGoldenRoomLevel()
		{
			throw new NotSupportedException("The games info names no golden room level.");
		}

		/// <summary>
		/// An upcoming machine or one in maintenance can't be built.
		/// </summary>
		public bool IsAvailable(GameSubType gameInfo)
		{
			return gameInfo != null && !gameInfo.upcomming && !gameInfo.maintenanceMode;
		}

		public bool IsGameSupported(int gameSubTypeId)
		{
			return GetGameInfo(gameSubTypeId) != null;
		}

		public int GetRoomIdForGame(int subGameId)
		{
			throw new NotSupportedException("The games info names no rooms.");
		}

		public bool IsLocked(GameSubType gameInfo)
		{
			return gameInfo.levelTypeId > UserLevel;
		}

		/// <summary>
		/// A machine that the games info doesn't name stays locked.
		/// </summary>
		public bool IsLocked(int gameSubTypeId)
		{
			GameSubType gameInfo = GetGameInfo(gameSubTypeId);
			return gameInfo == null || IsLocked(gameInfo);
		}

		public bool NeedApplicationUpdate(GameSubType gameInfo)
		{
			throw new NotSupportedException("The games info names no application versions.");
		}

		public bool SetGamesInfo(GameType gamesInfo)
		{
			if (gamesInfo == null)
			{
				return false;
			}
			RootGame = gamesInfo;
			return true;
		}

		public bool SetGamesInfo(GetGamesInfoResponse getGamesInfoResponse)
		{
			return SetGamesInfo(getGamesInfoResponse?.gameType);
		}

		public bool ShowInContests(int gameSubTypeId)
		{
			throw new NotSupportedException("The games info names no contest machines.");
		}
	}
}
