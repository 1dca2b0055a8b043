/*
 * Pairs an array of drawable icons with one visibility flag each, and every flag starts visible.
 * Flags can be set for all icons at once or for those at a given X,Y. Draw renders only entries
 * that are both visible and non-null. StartVideo and StopVideo act only on entries that are
 * IconVideo instances.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Models;
using Evtero.Sprite;
using ContentSystem;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
	public class AnimatedIcon
	{
		private readonly IDrawableIcon [] m_videos;
		private readonly bool[] m_visible;

		public bool IsVisible { get; set; }

		public AnimatedIcon(IDrawableIcon[] videos)
		{
			m_videos = videos;

			m_visible = new bool[m_videos.Length];
			for (int i = 0; i < m_visible.Length; i++)
			{
				m_visible [i] = true;
			}
			IsVisible = false;
		}

		public void SetAnimatedIconsVisible(bool visible)
		{
			for (int i = 0; i < m_visible.Length; i++)
			{
				m_visible[i] = visible;
			}
		}

		/// <summary>
		/// Every icon whose X and Y both match is updated. Null entries are skipped, and if nothing
		/// matches, all flags stay unchanged.
		/// </summary>
		public void SetAnimatedIconVisible(int x, int y,bool visible)
		{
			for (int i = 0; i < m_videos.Length; i++)
			{
				var icon = m_videos[i];
				if (icon != null && icon.X == x && icon.Y == y)
				{
					m_visible[i] = visible;
				}
			}
		}

		public void StartVideo()
		{
			foreach (var video in m_videos)
			{
				// The as cast yields null both for null entries and for icons of other types, so
				// those are skipped.
				var videoStrip = video as IconVideo;
				if (videoStrip != null)
				{
					videoStrip.Start ();
				}
			}
		}

		public void StopVideo()
		{
			foreach (var video in m_videos)
			{
				var videoStrip = video as IconVideo;
				if (videoStrip != null)
				{
					videoStrip.Stop ();
				}
			}
		}

		public void Draw(TransformModel relative, RenderContext renderContext, Effect effect,RenderSupport renderSupport,  Matrix2D transform) {
            if (m_videos.Length != 0)
            {
                for (int i = 0; i < m_videos.Length; i++)
                {
					if (m_visible [i] && m_videos [i] != null) { 
						m_videos [i].Draw(renderContext, renderSupport, transform);
					}
                }
            }
        }
	}
}
