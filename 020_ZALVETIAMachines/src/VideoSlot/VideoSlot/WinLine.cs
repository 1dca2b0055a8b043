/*
 * Draws one winning payline and drives its icon videos. In All mode Draw makes three passes: a
 * stretched sprite marks the stencil under each padded square with colour writes off, then the
 * line draws only outside that mask, then the square outlines go on top. Line mode draws only the
 * line, unmasked, and leaves videos alone. Videos mode draws neither line nor squares but lets
 * StartVideo and StopVideo run.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Models;
using Evtero.Renderers;
using ZALVETIA.Machines.VideoSlot.LinesEngine;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
	public class WinLine
	{
		private DrawMode m_drawMode;
		private readonly Evtero.Renderers.SpriteRenderer m_sprite;
		private readonly global::ZALVETIA.Machines.VideoSlot.LinesEngine.Line m_line;
		private readonly Square[] m_squares;
		private readonly IDrawableIcon[] m_icons;
		/// <summary>
		/// One flag per entry of m_icons, matched by index; the constructor sets them all true.
		/// </summary>
		private readonly bool[] m_visible;

		public WinLine(Evtero.Renderers.SpriteRenderer sprite, global::ZALVETIA.Machines.VideoSlot.LinesEngine.Line line, Square[] squares, IDrawableIcon[] icons)
		{
			this.m_drawMode = DrawMode.All;
			this.m_sprite = sprite;
			this.m_line = line;
			this.m_squares = squares;
			this.m_icons = icons;
			this.m_visible = new bool[this.m_icons.Length];
			for (int i = 0; i < this.m_visible.Length; i++)
			{
				this.m_visible[i] = true;
			}
			// A new line starts hidden until its owner sets IsVisible.
			this.IsVisible = false;
		}

		public bool IsVisible { get; set; }

		public void SetIconsVisible(bool visible)
		{
			for (int i = 0; i < this.m_visible.Length; i++)
			{
				this.m_visible[i] = visible;
			}
		}

		/// <summary>
		/// Matches icons by coordinates, not by index, so every icon at x, y changes, null entries
		/// are skipped, and no match changes nothing.
		/// </summary>
		public void SetIconVisible(int x, int y, bool visible)
		{
			for (int i = 0; i < this.m_icons.Length; i++)
			{
				IDrawableIcon icon = this.m_icons[i];
				if (icon != null && icon.X == x && icon.Y == y)
				{
					this.m_visible[i] = visible;
				}
			}
		}

		public void SetDrawMode(DrawMode mode)
		{
			this.m_drawMode = mode;
		}

		public void StartVideo()
		{
		    // Only icons that are IconVideo start; in Line mode no video starts.
		    if (m_drawMode != DrawMode.Line)
		    {
		        foreach (IDrawableIcon icon in m_icons)
		        {
		            var animated = icon as IconVideo;
		            animated?.Start();
		        }
		    }
		}

		public void StopVideo()
		{
		    // Mirrors StartVideo, so it acts only outside Line mode.
		    if (m_drawMode != DrawMode.Line)
		    {
		        foreach (IDrawableIcon icon in m_icons)
		        {
		            var animated = icon as IconVideo;
		            animated?.Stop();
		        }
		    }
		}

		public void Draw(TransformModel relative, RenderContext renderContext, Evtero.Graphics.Effects.Effect effect, RenderSupport renderSupport)
		{
			if (this.m_drawMode == DrawMode.All && this.m_line != null)
			{
				renderContext.BatchStateManager.PushStates(renderSupport.BlendStatesManager.DisabledWriteMaskNone, null, null, renderSupport.DepthStencilStatesManager.StencilAlwaysReplace, null, null);
				this.m_sprite.StretchMode = StretchMode.Fill;
				for (int i = 0; i < this.m_squares.Length; i++)
				{
					Square item = this.m_squares[i];
					RectangleF frame = item.Frame;
					// Grows the frame by half the line width on each side so the mask covers the
					// whole stroke: a frame at 10, 20 sized 100 by 80 with LineWidth 4 becomes 8,
					// 18 sized 104 by 84.
					frame.X -= item.LineWidth * 0.5f;
					frame.Y -= item.LineWidth * 0.5f;
					frame.Width += item.LineWidth;
					frame.Height += item.LineWidth;
					// Size is cut to whole pixels, so fractional widths lose their remainder.
					this.m_sprite.Size = new Size((int)frame.Width, (int)frame.Height);
					this.m_sprite.Draw(new Vector2D(frame.X, frame.Y) + relative.WorldTransform.Position, Vector2D.Zero, Matrix2D.Identity, Color.White, renderContext.QuadBatch);
				}
				renderContext.BatchStateManager.PopStates();
			}
			if (this.m_line != null && this.m_drawMode != DrawMode.Videos)
			{
				// In All mode the line draws only where the stencil differs from the square masks,
				// so it stays out of them; in Line mode the stencil is off.
				renderContext.BatchStateManager.PushStates(renderSupport.BlendStatesManager.NonPremultAlphaBlend, null, null, (this.m_drawMode == DrawMode.All) ? renderSupport.DepthStencilStatesManager.StencilNotEqualKeep : renderSupport.DepthStencilStatesManager.Disabled, null, effect);
				this.m_line.Draw(relative, renderContext, renderSupport);
				renderContext.BatchStateManager.PopStates();
			}
			// Outlines draw last with the stencil off so they sit above the line.
			if (this.m_drawMode == DrawMode.All)
			{
				renderContext.BatchStateManager.PushStates(renderSupport.BlendStatesManager.NonPremultAlphaBlend, null, null, renderSupport.DepthStencilStatesManager.Disabled, null, effect);
				for (int j = 0; j < this.m_squares.Length; j++)
				{
					this.m_squares[j].draw(relative, renderContext);
				}
				renderContext.BatchStateManager.PopStates();
			}
		}

		/// <summary>
		/// Recolours the line when present and every square.
		/// </summary>
		public void SetColor(Color color)
		{
			if (this.m_line != null)
			{
				this.m_line.Color = color;
			}
			for (int i = 0; i < this.m_squares.Length; i++)
			{
				this.m_squares[i].Color = color;
			}
		}

		/// <summary>
		/// Line draws only the line; Videos draws no line or squares; All draws both and plays
		/// videos.
		/// </summary>
		public enum DrawMode
		{
			Line,
			Videos,
			All
		}
	}
}
