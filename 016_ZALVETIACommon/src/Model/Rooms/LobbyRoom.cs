using Evtero;
using Evtero.Ext.Layouts.V3;
using Evtero.Scene.V3;
using Slots.Common.API.Model.Rooms;

namespace ZALVETIA.Common.Model.Rooms
{
	/// <summary>
	/// Room description whose size is read once from the holder's bounds when it is built.
	/// </summary>
	public class LobbyRoom
	{
		public int RoomId { get; private set; }
		public LinearLayout RoomLayout { get; private set; }
		public Size RoomSize { get; private set; }
		public IRoomBuilder RoomBuilder { get; private set; }
		public RoomName RoomName { get; private set; }

		public LobbyRoom (int roomId, RoomName roomName, LinearLayout roomLayout, IRoomBuilder roomBuilder, ContainerNode roomHolder)
		{
			RoomId = roomId;
			RoomLayout = roomLayout;
			RoomBuilder = roomBuilder;
			RoomName = roomName;
			// Later changes to the holder's bounds are not reflected here.
			RoomSize = roomHolder.BoundingRect.Size();
		}
	}
}
