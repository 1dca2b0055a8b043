/*
 * Scene object that draws one shared draw object once for each entry in Positions, using a
 * non-premultiplied alpha blend. With a null draw object or no positions nothing is drawn.
 */
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Graphics;
using ZALVETIA.Machines.Shared;
using Evtero;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
	public class ReferenceSceneObject : SceneObject
	{
		private readonly SceneObject _drawObject;
		public readonly List<SceneObject> Positions;
		
		public ReferenceSceneObject(Game game, SceneObject drawObject) : base(game)
		{
			_drawObject = drawObject;
			Positions = new List<SceneObject>();
			RenderStates.BlendState = game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
		}

		protected override void DrawSelf(RenderContext renderContext)
		{
			var count = Positions.Count;
			for (int i = 0; i < count; i++)
			{
				var item = _drawObject;
				if (item != null)
				{
					// Positions are made relative to the parent, so Parent must be set while
					// drawing; for example, x 100 under a parent at x 40 draws at x 60.
					item.TransformModel.Position = Positions[i].TransformModel.Position - Parent.TransformModel.Position;
					item.Update(Game.GameTime, TransformModel, ColorCorrectionModel, EmptyModelCollection);
					item.Draw(renderContext);
				}
			}
		}
	}
}
