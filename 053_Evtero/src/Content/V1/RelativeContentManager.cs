/*
 * A content manager whose CombinePath discards the first path, so ("Content", "ui/menu.json")
 * gives "ui/menu.json" and paths are used exactly as given.
 */
using Evtero.Content;
using Evtero.Storage;

namespace Evtero.Content.V1
{
	public class RelativeContentManager : ContentManager
	{
		public RelativeContentManager(Game game, IStorage storage)
			: base(game, storage)
		{
		}

		public RelativeContentManager(Game game)
			: base(game)
		{
		}

		public override string CombinePath(string path1, string path2)
		{
			return path2;
		}
	}
}
