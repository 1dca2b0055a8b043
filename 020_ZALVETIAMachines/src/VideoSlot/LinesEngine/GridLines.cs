/*
 * Support types for laying out win-line paths on a grid and for drawing a rectangular outline.
 * LineDefinition carries a line's number and colour, plus either cell indices read from JSON with
 * two end points, or a list of refraction points. GridLinesHolder records horizontal segments per
 * grid row, so a later placement can test a single point or a span for collisions. GridPoint links
 * to alternative points by tangent through a dictionary that its copies share. Square caches
 * corner geometry behind a dirty flag, and each draw builds a polyline around its frame and
 * submits it to the render context's quad batch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evtero;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Polyline;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.VideoSlot.LinesEngine {
	internal class LineDefinition {
		public readonly int number;
		public readonly Color color;
		/// <summary>
		/// Holds cellCount + 2 entries. The JSON cells go into indices 1..cellCount and the first
		/// and last slots stay zero, so [3,1,4] becomes {0,3,1,4,0}.
		/// </summary>
		public readonly int[] rawCells;
		public readonly ScreenPoint left;
		public readonly ScreenPoint right;
		public bool leftStartsHorizontally;
		public bool rightStartsHorizontally;
		public readonly int extensionTries;
		public List<ScreenPoint> refractions;
		public readonly bool isReverse;

		/// <summary>
		/// Refraction-only form: rawCells, left, right, isReverse and extensionTries keep their
		/// default values.
		/// </summary>
		public LineDefinition (int number, Color color, List<ScreenPoint> refractions) {
			this.number = number;
			this.color = color;
			this.refractions = refractions;
		}

		public LineDefinition (int number, Color color, JArray rawExternalCells, ScreenPoint left, ScreenPoint right, bool isReverse, int extensionTries) {
			int cellCount = rawExternalCells.Count;
			this.number = number;
			rawCells = new int[cellCount + 2];
			this.color = color;
			this.left = left;
			this.right = right;
			this.isReverse = isReverse;
			this.extensionTries = extensionTries;
			for (byte i = 0; i < cellCount; i++) {
				rawCells [i + 1] = (int)rawExternalCells [i];
			}
		}

		public override string ToString () {
			return "LineDef[`" + number + "' " + ZALVETIA.Machines.Shared.Utils.ToString<int> (rawCells) +
				", L=" + left + ", R=" + right +
				",\n  refr(" + (refractions == null ? "" : refractions.Count.ToString ()) + ")=" +
				ZALVETIA.Machines.Shared.Utils.ToString<ScreenPoint> (refractions) + "]";
		}
	}

	internal class GridLinesHolder {
		/// <summary>
		/// Maps a grid row y to the segments occupied on that row. add keys by the start point's y
		/// only, so every stored segment is treated as horizontal.
		/// </summary>
		private readonly Dictionary<int, List<Segment>> linesByY = new Dictionary<int, List<Segment>> (16);

		/// <summary>
		/// A point is taken when any segment on its row contains its x, with endpoints included. A
		/// row with no entry is free.
		/// </summary>
		public bool isFree (GridPoint gridPoint) {
			List<Segment> segments;
			if (linesByY.TryGetValue (gridPoint.y, out segments)) {
				foreach (Segment segment in segments) {
					if (segment.contains (gridPoint.x)) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Nothing is merged or checked here, so duplicate or overlapping segments simply pile up
		/// in the row's list.
		/// </summary>
		public void add (GridPoint gridPointStart, GridPoint gridPointEnd) {
			List<Segment> segments;
			if (!linesByY.TryGetValue (gridPointStart.y, out segments)) {
				segments = new List<Segment> ();
				linesByY.Add (gridPointStart.y, segments);
			}
			segments.Add (new Segment (gridPointStart.x, gridPointEnd.x));
		}

		/// <summary>
		/// Uses a strict overlap test. With [2,5] stored, a query [5,8] gives overlapStart 5 and
		/// overlapEnd 5, so touching ends count as free, while [4,8] gives 4 &lt; 5 and is blocked.
		/// The single-point isFree would report x = 5 as taken. A query with start.x greater than
		/// end.x overlaps nothing.
		/// </summary>
		public bool isFree (GridPoint gridPointStart, GridPoint gridPointEnd) {
			List<Segment> segments;
			if (linesByY.TryGetValue (gridPointStart.y, out segments)) {
				foreach (Segment segment in segments) {
					int overlapStart = Math.Max (gridPointStart.x, segment.start);
					int overlapEnd = Math.Min (gridPointEnd.x, segment.end);
					if (overlapStart < overlapEnd) {
						return false;
					}
				}
			}
			return true;
		}

		public override string ToString () {
			StringBuilder builder = new StringBuilder ();
			builder.Append ("GridLinesHolder[");
			foreach (KeyValuePair<int, List<Segment>> entry in linesByY) {
				builder.Append ("\n   y=" + entry.Key + ": " + ZALVETIA.Machines.Shared.Utils.ToString<Segment> (entry.Value));
			}
			builder.Append ("]");
			return builder.ToString ();
		}
	}

	/// <summary>
	/// Inclusive range of x values on one row. Both isFree overloads read start as the smaller x.
	/// </summary>
	internal class Segment {
		public readonly int start;
		public readonly int end;

		public Segment (int start, int end) {
			this.start = start;
			this.end = end;
		}

		public bool contains (int coord) {
			return coord >= start && coord <= end;
		}

		public override string ToString () {
			return "Segm[start=" + start + ", end=" + end + "]";
		}
	}

	internal class Cell : ScreenPoint {
		public Cell (int x, int y, int radiusX, int radiusY) : base (x, y, radiusX, radiusY) {
		}

		/// <summary>
		/// The vertical extent is y ± radiusY, inclusive: y = 100 with radiusY = 20 covers 80
		/// through 120, and isWithinY tests another point's y against that range.
		/// </summary>
		public int getTopBoundary () {
			return y - radiusY;
		}

		public int getBottomBoundary () {
			return y + radiusY;
		}

		public bool isWithinY (ScreenPoint point) {
			return point.y >= getTopBoundary () && point.y <= getBottomBoundary ();
		}

		public override string ToString () {
			return "Cell[x=" + x + ", y=" + y + " | radX=" + radiusX + ", radY=" + radiusY + "]";
		}
	}

	internal class GridPoint {
		public int x;
		public int y;
		public int tangent;
		/// <summary>
		/// Alternative points keyed by tangent, created lazily by the first addComplementary.
		/// </summary>
		private Dictionary<int, GridPoint> complementaries;

		public GridPoint (int x, int y, int tangent) {
			this.x = x;
			this.y = y;
			this.tangent = tangent;
		}

		/// <summary>
		/// Takes the same complementaries dictionary reference as the source, so points added
		/// through either instance are seen by both. copy behaves the same way.
		/// </summary>
		public GridPoint (GridPoint another) : this (another.x, another.y, another.tangent) {
			complementaries = another.complementaries;
		}

		public void copy (GridPoint another) {
			x = another.x;
			y = another.y;
			tangent = another.tangent;
			complementaries = another.complementaries;
		}

		public GridPoint getComplementary (int tang) {
			if (complementaries == null) {
				return null;
			}
			GridPoint point;
			complementaries.TryGetValue (tang, out point);
			return point;
		}

		/// <summary>
		/// Removes any existing entry for the tangent first, so the latest point wins and Add
		/// cannot throw on a duplicate key.
		/// </summary>
		public void addComplementary (int tang, GridPoint point) {
			if (complementaries == null) {
				complementaries = new Dictionary<int, GridPoint> (1);
			}
			if (complementaries.ContainsKey (tang)) {
				complementaries.Remove (tang);
			}
			complementaries.Add (tang, point);
		}

		public override string ToString () {
			return "GridPoint[x=" + x + ", y=" + y + ", tan=" + tangent + "]";
		}
	}

	/// <summary>
	/// Two preallocated GridPoints that callers can overwrite with copy instead of allocating new
	/// points.
	/// </summary>
	internal class Reusables {
		internal readonly GridPoint gridPoint1 = new GridPoint (0, 0, 0);
		internal readonly GridPoint gridPoint2 = new GridPoint (0, 0, 0);
	}

	public class Square {
		private RectangleF m_frame;
		private Color m_color;
		private SpriteRenderer m_sprite;
		private float m_width;
		private bool m_dirty;
		/// <summary>
		/// Row 0 holds outer corners and row 1 inner corners, each offset by half the line width
		/// from the frame. The corners run X,Y; X+Width,Y; X+Width,Y+Height; X,Y+Height; then back
		/// to X,Y.
		/// </summary>
		private Vector2D[,] m_linesGrid;

		public RectangleF Frame {
			get {
				return m_frame;
			}
			set {
				m_frame = value;
				m_dirty = true;
			}
		}

		/// <summary>
		/// Setting the colour does not mark the geometry dirty, because draw passes m_color to the
		/// batch on every call.
		/// </summary>
		public Color Color {
			get {
				return m_color;
			}
			set {
				m_color = value;
			}
		}

		public float LineWidth {
			get {
				return m_width;
			}
			set {
				m_width = value;
				m_dirty = true;
			}
		}

		public Square (SpriteRenderer sprite, RectangleF frame, Color color, float lineWidth) {
			m_sprite = sprite;
			m_frame = frame;
			m_color = color;
			m_width = lineWidth;
			m_dirty = true;
		}

		/// <summary>
		/// Example: frame (0,0,10,10) with width 2 gives outer first corner (-1,-1) and inner
		/// (1,1), and outer third corner (11,11) with inner (9,9).
		/// </summary>
		public void calculate () {
			m_linesGrid = new Vector2D[2, 5];
			float halfWidth = m_width * 0.5f;
			m_linesGrid [0, 0] = new Vector2D (m_frame.X - halfWidth, m_frame.Y - halfWidth);
			m_linesGrid [1, 0] = new Vector2D (m_frame.X + halfWidth, m_frame.Y + halfWidth);
			m_linesGrid [0, 1] = new Vector2D (m_frame.X + m_frame.Width + halfWidth, m_frame.Y - halfWidth);
			m_linesGrid [1, 1] = new Vector2D (m_frame.X + m_frame.Width - halfWidth, m_frame.Y + halfWidth);
			m_linesGrid [0, 2] = new Vector2D (m_frame.X + m_frame.Width + halfWidth, m_frame.Y + m_frame.Height + halfWidth);
			m_linesGrid [1, 2] = new Vector2D (m_frame.X + m_frame.Width - halfWidth, m_frame.Y + m_frame.Height - halfWidth);
			m_linesGrid [0, 3] = new Vector2D (m_frame.X - halfWidth, m_frame.Y + m_frame.Height + halfWidth);
			m_linesGrid [1, 3] = new Vector2D (m_frame.X + halfWidth, m_frame.Y + m_frame.Height - halfWidth);
			m_linesGrid [0, 4] = new Vector2D (m_frame.X - halfWidth, m_frame.Y - halfWidth);
			m_linesGrid [1, 4] = new Vector2D (m_frame.X + halfWidth, m_frame.Y + halfWidth);
		}

		public void draw (TransformModel relative, RenderContext renderContext) {
			// Geometry is rebuilt only on the first draw or after Frame or LineWidth changed.
			if (m_dirty) {
				calculate ();
				m_dirty = false;
			}
			var spriteFrameSheet = m_sprite.SpriteFrameSheet;
			Matrix2D.CreateRotation (relative.Angle, out var rotation);
			// Rotation by the model's angle is combined with its scale into the transform applied
			// to every quad.
			Matrix2D.Scale (rotation, relative.Scale, out var worldTransform);

			var texture = spriteFrameSheet.Texture;

			// The polyline passes through the four frame corners and returns to X,Y, using the
			// square's line width.
			var mesh = new Evtero.Graphics.Primitives.Polyline (
				   m_width,
				   true ,
				   new PolylinePoint [] {
					   new PolylinePoint (new Vector2D (m_frame.X, m_frame.Y)),
					   new PolylinePoint (new Vector2D (m_frame.X, m_frame.Y + m_frame.Height)),
					   new PolylinePoint (new Vector2D (m_frame.X + m_frame.Width, m_frame.Y + m_frame.Height)),
					   new PolylinePoint (new Vector2D (m_frame.X + m_frame.Width, m_frame.Y)),
					   new PolylinePoint (new Vector2D (m_frame.X, m_frame.Y))
				   }
				   );
			// Four vertices make one quad, so shifting right by two gives the quad count: 40
			// vertices give 10 quads.
			var capacity = mesh.Vertices.Length >> 2;
			// The batch starts without a texture. The quads are tinted with m_color and placed by
			// the model's world position and origin.
			renderContext.VertexBasedQuadBatch.BeginBatch ((Texture2D)null, capacity);
			var p = relative.WorldTransform.Position;
			var o = relative.Origin;
			renderContext.VertexBasedQuadBatch.AddQuads (mesh.Vertices, capacity, ref p, ref o, ref worldTransform, ref m_color);
		}

		private static double m_radiansToDegrees = (180.0d / Math.PI);
	}
}
