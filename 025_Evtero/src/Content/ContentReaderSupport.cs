using Evtero.Media;
using Evtero.Platform;

namespace Evtero.Content
{
	/// <summary>
	/// What a content reader may reach while it reads: the game, its platform and media providers,
	/// the reader registry, and the content manager that nested loads go through (a hierarchic
	/// wrapper puts itself there).
	/// </summary>
	public class ContentReaderSupport
	{
		public readonly Game Game;
		public IContentManager ContentManager;
		public IContentTypeReaderManager TypeReaderManager;

		public ContentReaderSupport(Game game, IContentManager contentManager, IContentTypeReaderManager typeReaderManager)
		{
			Game = game;
			ContentManager = contentManager;
			TypeReaderManager = typeReaderManager;
		}

		public IPlatform Platform => Game.Platform;

		public MediaProviders MediaProviders => Game.MediaProviders;
	}
}
