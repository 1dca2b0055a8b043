/*
 * Updates a list of child nodes from the game's frame pulse instead of the scene tree. Each pulse
 * wraps the elapsed time in a GameTime and, while Active, updates every held child whose Parent is
 * set. The node starts inactive, and Dispose unsubscribes from the pulse and drops the children.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Core
{
    public class AlwaysUpdateNode : AbstractNode
    {
        protected ComponentCollection<AbstractNode> _components;

        public AlwaysUpdateNode(Game game) : base(game)
        {
            _components = new ComponentCollection<AbstractNode>(0);
            Game.FramePulse.FramePulsate += OnPulsate;
            Active = false;
        }

        public void AddChild(AbstractNode child)
        {
            _components.Add(child);
        }

        public void RemoveChild(AbstractNode child)
        {
            _components.Remove(child);
        }

        public void RemoveChildren()
        {
			_components.RemoveAll();
        }

		private void OnPulsate(float dt)
		{
			// dt is taken as milliseconds, so a pulse of 16.7 gives a 16.7 ms elapsed span, paired
			// with the current frame id and total time.
			Update(new GameTime(Game.GameTime.FrameId, Game.TotalTime, TimeSpan.FromMilliseconds(dt)));
		}

		public override void Update(GameTime time)
		{			
			if (Active)
			{
				foreach (var node in _components.All)
				{
					if (node.Parent != null)
					{
						node.Update(time);
					}
				}
			}
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Game.FramePulse.FramePulsate -= OnPulsate;
                _components.RemoveAll();
			}
			
			base.Dispose(disposing);
        }
    }
}
