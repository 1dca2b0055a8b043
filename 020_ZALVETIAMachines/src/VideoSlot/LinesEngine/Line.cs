/*
 * Turns a list of centre points into a thick textured strip and draws it through the quad batch.
 * Calculate offsets each segment by half the width to both sides into a two-row grid, joining
 * neighbouring segments according to the edge style, and IntersectPoint supplies the join corners.
 * Draw runs Calculate while the dirty flag is set, turns row 0 of the grid into a Polyline, pushes
 * alpha blending with a shared vertex-colour effect, adds the polyline's quads and pops the
 * states. ResetColor restores the colour captured at construction after the Color setter has
 * changed it.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using VertexPosition2DColorTexture = Evtero.Graphics.VertexPosition2DColorTexture;
using System.Collections.Generic;
using Evtero.Models;
using Evtero.Polyline;
using Evtero.Renderers;
using Evtero.Graphics.Primitives;
using System;


namespace ZALVETIA.Machines.VideoSlot.LinesEngine {
    /// <summary>
    /// Линия
    /// </summary>
    public class Line
    {
        /// <summary>
        /// Centre points in drawing order; the list is held by reference, and its Count sizes the
        /// grid in Calculate and the polyline in Draw.
        /// </summary>
        private List<Vector2D> m_points;
        private Color m_color;
        /// <summary>
        /// ARGB value of the constructor colour; ResetColor writes it back into m_color, undoing
        /// any colour set through the property since.
        /// </summary>
        private readonly uint m_refColor;

        /// <summary>
        /// Setting a colour here leaves m_refColor unchanged, so ResetColor still returns to the
        /// constructor colour.
        /// </summary>
        public Color Color
        {
            get { return m_color; }
            set {m_color = value; }
        }
        /// <summary>
        /// Supplies the texture and the UV rectangle of its first frame to Draw.
        /// </summary>
        private readonly SpriteRenderer m_sprite;

        /// <summary>
        /// Join style used by Calculate; it is readonly and the constructor sets it to
        /// EdgeStyle_AcuteAngle.
        /// </summary>
        private readonly EdgeStyle m_edgeStyle;
        /// <summary>
        /// Full stroke width: Calculate offsets by half of it on each side, and the Polyline in
        /// Draw receives it whole.
        /// </summary>
        private float m_width;
        /// <summary>
        /// True until the first Draw runs Calculate; nothing in this class sets it back to true, so
        /// the grid is computed once from the points as they are at that moment.
        /// </summary>
        private bool m_dirty;

        /// <summary>
        /// Row 0 holds edge points on the (+tx, -ty) side of the centre line and row 1 on the (-tx,
        /// +ty) side; null until Calculate builds it, and the column count depends on the edge
        /// style.
        /// </summary>
        private Vector2D[,] m_linesGrid = null;

        public Line(SpriteRenderer sprite, List<Vector2D> points, Color color, float lineWidth)
        {
            m_sprite = sprite;
            m_points = points;
            m_color = color;
            m_refColor = color.Argb;
            m_width = lineWidth;
            m_edgeStyle = EdgeStyle.EdgeStyle_AcuteAngle;
            m_dirty = true;
        }

        public void ResetColor()
        {
            m_color.Argb = m_refColor;
        } 

        /// <summary>
        /// Builds m_linesGrid from m_points and m_width. For a segment p0 to p1, angle = atan2(dy,
        /// dx), and (sin, -cos) times half the width is perpendicular to the direction (cos, sin),
        /// so adding and subtracting it gives the two edges. Example: (0,0) to (10,0), width 4:
        /// angle 0, tx 0, ty 2, so row 0 gets (0,-2),(10,-2) and row 1 gets (0,2),(10,2).
        /// </summary>
        private void Calculate()
        {
            switch (m_edgeStyle)
            {
                case EdgeStyle.EdgeStyle_WithAngle:
                    {

                        // Two columns per segment, start then end, so n points give 2(n-1) columns
                        // and neighbouring segments are not joined at their shared point.
                        m_linesGrid = new Vector2D[2, (m_points.Count - 1) << 1];
                        float halfWidth = m_width * 0.5f;
                        for (int i = 1; i < m_points.Count; i++)
                        {
                            Vector2D p1 = m_points[i];
                            Vector2D p0 = m_points[i - 1];

                            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

                            float tx = (float)Math.Sin(angle) * halfWidth;
                            float ty = (float)Math.Cos(angle) * halfWidth;

                            m_linesGrid[0, i * 2 - 2] = new Vector2D(p0.X + tx, p0.Y - ty);
                            m_linesGrid[1, i * 2 - 2] = new Vector2D(p0.X - tx, p0.Y + ty);

                            m_linesGrid[0, i * 2 - 1] = new Vector2D(p1.X + tx, p1.Y - ty);
                            m_linesGrid[1, i * 2 - 1] = new Vector2D(p1.X - tx, p1.Y + ty);
                        }
                    }
                    break;
                case EdgeStyle.EdgeStyle_WithAngle_2:
                    {
                        m_linesGrid = new Vector2D[2, (m_points.Count - 1) << 1];
                        float halfWidth = m_width * 0.5f;
                        for (int i = 1; i < m_points.Count; i++)
                        {
                            Vector2D p1 = (m_points[i]);
                            Vector2D p0 = (m_points[i - 1]);

                            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

                            float tx = (float)Math.Sin(angle) * halfWidth;
                            float ty = (float)Math.Cos(angle) * halfWidth;
                            int index = i * 2 - 2;
                            m_linesGrid[0, index] = new Vector2D(p0.X + tx, p0.Y - ty);
                            m_linesGrid[1, index] = new Vector2D(p0.X - tx, p0.Y + ty);
                            index++;
                            m_linesGrid[0, index] = new Vector2D(p1.X + tx, p1.Y - ty);
                            m_linesGrid[1, index] = new Vector2D(p1.X - tx, p1.Y + ty);
                        }

                        // Each even i from 2 is the first column of a segment whose predecessor
                        // ends at column i-1; with 3 points the grid has 4 columns and only i = 2
                        // runs. Per row, the two edge lines are intersected, and when the crossing
                        // lies closer to the previous segment's start than that segment's end
                        // does, the previous end and the next start are both pulled to the
                        // crossing; otherwise they stay as computed.
                        for (int i = 2; i < m_linesGrid.GetLength(1) - 1; i += 2)
                        {
                            var interSectionPoint = IntersectPoint(m_linesGrid[0, i - 2], m_linesGrid[0, i - 1], m_linesGrid[0, i], m_linesGrid[0, i + 1]);
                            if (Vector2D.DistanceSquared(m_linesGrid[0, i - 2], m_linesGrid[0, i - 1]) > Vector2D.DistanceSquared(m_linesGrid[0, i - 2], interSectionPoint))
                            {
                                m_linesGrid[0, i - 1] = interSectionPoint;
                                m_linesGrid[0, i] = interSectionPoint;
                            }

                            interSectionPoint = IntersectPoint(m_linesGrid[1, i - 2], m_linesGrid[1, i - 1], m_linesGrid[1, i], m_linesGrid[1, i + 1]);
                            if (Vector2D.DistanceSquared(m_linesGrid[1, i - 2], m_linesGrid[1, i - 1]) > Vector2D.DistanceSquared(m_linesGrid[1, i - 2], interSectionPoint))
                            {
                                m_linesGrid[1, i - 1] = interSectionPoint;
                                m_linesGrid[1, i] = interSectionPoint;
                            }
                        }
                    }
                    break;
                case EdgeStyle.EdgeStyle_AcuteAngle:
                    {
                        // One column per point: the end columns are plain offsets and every
                        // interior column is the corner where the two neighbouring offset edges
                        // meet, so Draw can read exactly m_points.Count columns.
                        m_linesGrid = new Vector2D[2, m_points.Count];
                        float halfWidth = m_width * 0.5f;
                        for (int i = 1; i < m_points.Count; i++)
                        {
                            Vector2D p1 = m_points[i];
                            Vector2D p0 = m_points[i - 1];
                            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);
                            float tx = (float)Math.Sin(angle) * halfWidth;
                            float ty = (float)Math.Cos(angle) * halfWidth;
                            // The first point has only the outgoing segment, so its offsets come
                            // straight from it.
                            if (i == 1)
                            {
                                m_linesGrid[0, 0] = new Vector2D(p0.X + tx, p0.Y - ty);
                                m_linesGrid[1, 0] = new Vector2D(p0.X - tx, p0.Y + ty);
                            }
                            // The last point has only the incoming segment; every other point is
                            // joined in the else branch.
                            if (i == m_points.Count - 1)
                            {
                                m_linesGrid[0, i] = new Vector2D(p1.X + tx, p1.Y - ty);
                                m_linesGrid[1, i] = new Vector2D(p1.X - tx, p1.Y + ty);
                            }
                            else
                            {
                                Vector2D p1Shift0 = new Vector2D(p1.X + tx, p1.Y - ty);
                                Vector2D p1Shift1 = new Vector2D(p1.X - tx, p1.Y + ty);

                                // The following segment's offsets at p1 and at the next point
                                // define the outgoing edge line.
                                Vector2D nextPoint = m_points[i + 1];
                                float nextAngle = (float)Math.Atan2(nextPoint.Y - p1.Y, nextPoint.X - p1.X);
                                float nextTx = (float)Math.Sin(nextAngle) * halfWidth;
                                float nextTy = (float)Math.Cos(nextAngle) * halfWidth;

                                Vector2D p1NextShift0 = new Vector2D(p1.X + nextTx, p1.Y - nextTy);
                                Vector2D p1NextShift1 = new Vector2D(p1.X - nextTx, p1.Y + nextTy);

                                Vector2D nextInfiniteA0 = new Vector2D(nextPoint.X + nextTx, nextPoint.Y - nextTy);
                                Vector2D nextInfiniteA1 = new Vector2D(nextPoint.X - nextTx, nextPoint.Y + nextTy);

                                // Corner is the crossing of the incoming edge line (previous
                                // column to p1 shifted) with the outgoing one. Example: points
                                // (0,0),(10,0),(10,10), width 2: the incoming row 0 edge is y = -1
                                // and the outgoing one runs along x = 11, so the corner is
                                // (11,-1); row 1 gives (9,1).
                                m_linesGrid[0, i] = IntersectPoint(m_linesGrid[0, i - 1], p1Shift0, p1NextShift0, nextInfiniteA0);
                                m_linesGrid[1, i] = IntersectPoint(m_linesGrid[1, i - 1], p1Shift1, p1NextShift1, nextInfiniteA1);
                            }
                        }
                    }
                    break;
                // These styles leave m_linesGrid as it was.
                case EdgeStyle.EdgeStyle_Rounded:
                default:
                    break;
            }
        }

        /// <summary>
        /// http://mathworld.wolfram.com/Line-LineIntersection.html
        /// </summary>
        private Vector2D IntersectPoint(Vector2D A, Vector2D B, Vector2D C, Vector2D D)
        {
            // Intersects the infinite line through A and B with the one through C and D using
            // slope k and intercept b, where b is B.Y - k*B.X written over the common denominator.
            // Lines of equal slope and two vertical lines both return B; when only one line is
            // vertical, x comes from it and y from the other line's equation.
            Vector2D result = new Vector2D();
            if ((A.X != B.X) && (C.X != D.X))
            {
                float k1 = (A.Y - B.Y) / (A.X - B.X);
                float b1 = (B.Y * (A.X - B.X) - B.X * (A.Y - B.Y)) / (A.X - B.X);

                float k2 = (C.Y - D.Y) / (C.X - D.X);
                float b2 = (D.Y * (C.X - D.X) - D.X * (C.Y - D.Y)) / (C.X - D.X);
                if (k1 == k2)
                {
                    return B;
                }
                // Solving k1*x + b1 = k2*x + b2 gives x = (b2 - b1)/(k1 - k2). Example: y = -1 (k1
                // 0, b1 -1) and y = x - 5 (k2 1, b2 -5) give x = 4, y = -1.
                result.X = -(b1 - b2) / (k1 - k2);
                result.Y = result.X * k1 + b1;

                return result;
            }
            if ((A.X == B.X) && (C.X == D.X))
            {
                return B;
            }
            if (A.X == B.X)
            {
                float k2 = (C.Y - D.Y) / (C.X - D.X);
                float b2 = (D.Y * (C.X - D.X) - D.X * (C.Y - D.Y)) / (C.X - D.X);
                result.X = A.X;
                result.Y = result.X * k2 + b2;
            }
            else if (C.X == D.X)
            {
                float k1 = (A.Y - B.Y) / (A.X - B.X);
                float b1 = (B.Y * (A.X - B.X) - B.X * (A.Y - B.Y)) / (A.X - B.X);

                result.X = C.X;
                result.Y = result.X * k1 + b1;
            }

            return result;
        }


        /// <summary>
        /// Fills the grid on first use, then builds the polyline from row 0 only, one point per
        /// entry of m_points, which matches the column count of the acute-angle grid.
        /// </summary>
        public void Draw(TransformModel relative, RenderContext renderContext, RenderSupport renderSupport)
        {
            if (m_dirty)
            {
                Calculate();
                m_dirty = false;
            }

            Matrix2D.CreateRotation(relative.Angle, out var rotation);
            Matrix2D.Scale(rotation, relative.Scale, out _);
            {
                var points = new System.Collections.Generic.List<PolylinePoint>();

                for (int i = 0; i < m_points.Count; i++)
                {
                    points.Add(new PolylinePoint(m_linesGrid[0, i]));
                }

                // Texture coordinates are the U1/V1 to U2/V2 rectangle of the sprite sheet's first
                // frame, so the strip shows that frame's region of the texture.
                var spriteFrame = m_sprite.SpriteFrameSheet.FrameArray[0];
                var primitive = new Polyline(points, new Vector2D(spriteFrame.RenderQuad.U1, spriteFrame.RenderQuad.V1),
                    new Vector2D(spriteFrame.RenderQuad.U2, spriteFrame.RenderQuad.V2), m_width, false);

                // Alpha blending and the shared effect stay pushed only for this batch; PopStates
                // below restores the earlier states, so the two calls must stay paired.
                renderContext.BatchStateManager.PushStates(renderSupport.BlendStatesManager.AlphaBlend, GetEffect(renderSupport));
                // Polyline vertices come in groups of four per quad, so the quad count is Length /
                // 4.
                renderContext.VertexBasedQuadBatch.BeginBatch(m_sprite.SpriteFrameSheet.Texture, primitive.Vertices.Length / 4);
                var position = relative.WorldTransform.Position;
                var origin = relative.Origin;
                var transform = relative.WorldTransform.Transform;
                // Quads are placed with the model's world position, origin and transform and
                // tinted with m_color.
                renderContext.VertexBasedQuadBatch.AddQuads(primitive.Vertices, primitive.Vertices.Length / 4, ref position,
                    ref origin, ref transform, ref m_color);
                renderContext.BatchStateManager.PopStates();
            }
        }

        private enum EdgeStyle
        {
            EdgeStyle_WithAngle,
            EdgeStyle_WithAngle_2,
            EdgeStyle_AcuteAngle,
            EdgeStyle_Rounded
        }

        /// <summary>
        /// One effect shared by every Line, created on the first GetEffect call with that call's
        /// RenderSupport and reused afterwards.
        /// </summary>
        private static Effect _effect;

        private static Effect GetEffect(RenderSupport renderSupport)
        {
            return _effect ?? (_effect = new VertexColor(renderSupport));
        }
    }
}
