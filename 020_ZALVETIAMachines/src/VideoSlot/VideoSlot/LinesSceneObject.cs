/*
 * Holds two lists of line objects and draws them in every pass. Plain lines are always drawn, and
 * win lines are drawn only when their IsVisible is set. Win lines are drawn after the plain lines.
 * Both lists are filled through the Add methods and are emptied together by ClearLines.
 */
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Scene.V2;

using System;
using System.Collections.Generic;

using ZALVETIA.Machines.VideoSlot.LinesEngine;

using Color = Evtero.Color;


namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    public class LinesSceneObject: SceneObject
    {
        private List<Line> m_lines = new List<Line>();
        private List<WinLine> m_winLines = new List<WinLine>();
        
        public LinesSceneObject( Game game, IContentManager manager ):base(game){

        }
        
        public void AddLine( Line line ){
            m_lines.Add( line );
        }

        public void AddWinLine( WinLine line )
        {
            m_winLines.Add( line );
        }
		
		/// <summary>
		/// Empties both lists in one call, so plain lines and win lines cannot be cleared
		/// separately.
		/// </summary>
		public void ClearLines(){
			m_lines.Clear();
            m_winLines.Clear();
		}

        protected override void DrawSelf(RenderContext renderContext)
        {
            if (m_lines != null)
            {
                foreach (Line line in m_lines)
                {
                    line.Draw(TransformModel,renderContext, RenderSupport);
                }
            }

            if (m_winLines != null)
            {
                foreach (WinLine line in m_winLines)
                {
                    if (line.IsVisible)
                    {
                        line.Draw(TransformModel,renderContext, null, RenderSupport);
                    }
                }
            }
        }
    }
}
