/*
 * Collects AnimatedIcon instances and draws them as part of the scene graph. Callers add icons
 * with AddAnimatedIcon, stop their videos with StopVideos and empty the collection with
 * ClearLines. Each DrawSelf pass renders only the icons whose IsVisible is set, and passes this
 * object's transform so the icons follow its position.
 */
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Scene.V2;

using System.Collections.Generic;

using ZALVETIA.Machines.VideoSlot.LinesEngine;

using Color = Evtero.Color;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    public class AnimatedIconSceneObject : SceneObject
    {
        private List<AnimatedIcon> m_animatedIcons = new List<AnimatedIcon>();

        public AnimatedIconSceneObject(Game game, IContentManager manager) : base(game)
        {

        }

        public void AddAnimatedIcon(AnimatedIcon icon)
        {
            m_animatedIcons.Add(icon);
        }

        /// <summary>
        /// Despite its name, this empties the animated icon list and does not stop their videos, so
        /// call StopVideos first if playback has to end.
        /// </summary>
        public void ClearLines()
        {
            m_animatedIcons.Clear();
        }

        public void StopVideos()
        {
            foreach (AnimatedIcon icon in m_animatedIcons)
            {
                icon.StopVideo();
            }
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            if (m_animatedIcons != null)
            {
                foreach (AnimatedIcon icon in m_animatedIcons)
                {
                    if (icon.IsVisible)
                    {
                        icon.Draw(TransformModel, renderContext, null, RenderSupport, TransformModel.WorldTransform.Transform);
                    }
                }
            }
        }
    }
}
