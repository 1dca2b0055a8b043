using System.Collections.Generic;
using Evtero.Graphics;

namespace Evtero
{
	/// <summary>
	/// Textures loaded on another thread ask for their mip levels here; the levels are made on the
	/// render thread at the next frame.
	/// </summary>
	public class GenerateMipsPass : AbstractPass
	{
		private readonly Game _game;
		private List<Texture> _pending = new List<Texture>();
		private List<Texture> _running = new List<Texture>();

		public GenerateMipsPass(Game game)
		{
			_game = game;
		}

		public void Add(Texture texture)
		{
			if (texture == null)
				return;
			lock (_pending)
			{
				_pending.Add(texture);
			}
		}

		public override void Do(GameTime time)
		{
			lock (_pending)
			{
				(_pending, _running) = (_running, _pending);
			}
			IDeviceContext context = _game.RenderContext.DeviceContext;
			for (int i = 0; i < _running.Count; i++)
				context.GenerateMips(_running[i]);
			_running.Clear();
		}
	}
}
