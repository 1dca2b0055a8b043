/*
 * Draws a list of colored lines as quads in a single vertex-color batch with alpha blending. Each
 * line is tinted by this object's color and placed with its world position, origin and transform.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Scene.V2;
using ReelsEngine.Lines;
using System.Collections.Generic;

namespace ReelsEngine.ReelsSceneObjects
{
	public class LinesSceneObject : SceneObject, IReelsLinesObject
	{
		private readonly Effect _effect;
		public Texture2D Texture;

		public LinesSceneObject(Game game)
			: base(game)
		{
			_effect = new VertexColor(this.RenderSupport);
			DrawableLines = new List<ColoringLine>();
		}

		public List<ColoringLine> DrawableLines { get; }

		protected override void DrawSelf(RenderContext renderContext)
		{
			// An empty list pushes no states and opens no batch.
			if (DrawableLines.Count > 0)
			{
				// These states are popped after the lines are added, so later draws get back the
				// states that were active before.
				renderContext.BatchStateManager.PushStates(base.RenderSupport.BlendStatesManager.AlphaBlend, _effect);

				var vertexCount = 0;

				for(int i = 0; i < DrawableLines.Count; i++)
				{
					// Four vertices make one quad, so 12 vertices count as 3; the summed quad
					// count sizes the batch opened below.
					vertexCount += DrawableLines[i].Line.Vertices.Length >> 2;
				}

				renderContext.VertexBasedQuadBatch.BeginBatch(Texture, vertexCount);

				var position = TransformModel.WorldTransform.Position;
				var origin = TransformModel.Origin;
				var transform = TransformModel.WorldTransform.Transform;

				for (int i = 0; i < DrawableLines.Count; i++)
				{
					var line = DrawableLines[i].Line;
					// Multiplying by the object's color lets a fade or tint on this object apply
					// to every line.
					var color = DrawableLines[i].Color * TransformModel.Color;

					renderContext.VertexBasedQuadBatch.AddQuads(line.Vertices, line.Vertices.Length >> 2, ref position, ref origin, ref transform, ref color);
				}

				renderContext.BatchStateManager.PopStates();
			}
		}
	}
}
