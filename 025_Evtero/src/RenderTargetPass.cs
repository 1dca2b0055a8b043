/*
 * Keeps the registered off-screen renderers and, on each Do, calls Render on each one with the
 * game's render context, in the order they were added.
 */
using System.Collections.Generic;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero
{
	/// <summary>
	/// Lets every registered off-screen renderer draw into its own target, before the frame itself
	/// is drawn.
	/// </summary>
	public class RenderTargetPass : AbstractPass
	{
		private readonly Game _game;
		private readonly List<IRenderTargetRenderer> _renderers = new List<IRenderTargetRenderer>();
		private readonly List<IRenderTargetRenderer> _snapshot = new List<IRenderTargetRenderer>();

		public RenderTargetPass(Game game)
		{
			_game = game;
		}

		public void Add(IRenderTargetRenderer renderer)
		{
			// Null and repeated renderers are ignored.
			if (renderer != null && !_renderers.Contains(renderer))
				_renderers.Add(renderer);
		}

		public void Remove(IRenderTargetRenderer renderer) => _renderers.Remove(renderer);

		public override void Do(GameTime time)
		{
			RenderContext context = _game.RenderContext;
			// A fresh copy is taken each frame, so a renderer that adds or removes renderers while
			// rendering changes only the next frame's list.
			_snapshot.AddRange(_renderers);
			for (int i = 0; i < _snapshot.Count; i++)
				_snapshot[i].Render(context);
			_snapshot.Clear();
		}
	}
}
