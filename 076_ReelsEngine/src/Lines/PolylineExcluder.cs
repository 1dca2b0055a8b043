/*
 * Cuts the crossings of a second polyline into a first polyline by recoloring points. Exclude
 * copies the first line and uses Intersection to find where each of its segments crosses the
 * second line. It sorts those crossings and inserts new points at them. A crossing counter makes
 * the inserted points alternate between transparent runs and the first point's color. BoundingRect
 * and InBounding decide whether the end points start inside the second line's extent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Polyline;

namespace ReelsEngine.Lines
{
	public class PolylineExcluder
	{
		public PolylinePoints Exclude(PolylinePoints origFirstLineData, PolylinePoints secondLineData)
		{
			PolylinePoints firstLineData = new PolylinePoints(origFirstLineData.Points);
			Color excludedColor = firstLineData.Points[0].Color;
			int excludedReelNumber = 0;
			var excludedBounding = BoundingRect(secondLineData);

			// A start strictly inside the second line's box begins transparent and sets the
			// counter to 1, which flips which crossings hide the line and which restore its color.
			if (InBounding(firstLineData.Points[0].Point, excludedBounding))
			{
				firstLineData.Points[0].Color = Color.Transparent;
				excludedReelNumber++;
			}
			if (InBounding(firstLineData.Points[firstLineData.Points.Length - 1].Point, excludedBounding))
				firstLineData.Points[firstLineData.Points.Length - 2].Color = Color.Transparent;

			int i = 0;
			// Both collections span the whole call, so a crossing found once is never added again
			// and the dictionary Add never meets a duplicate key.
			var intersected = new HashSet<Vector2D>(new PointerQualityComparer());
			var isVerticalCrossing = new Dictionary<Vector2D, Boolean>(new PointerQualityComparer());
			for (; i < firstLineData.Points.Length - 1; i++)
			{
				int j = 0;
				var intersections = new List<Vector2D>();
				for (; j < secondLineData.Points.Length - 1; j++)
				{
					Vector2D intersec;
					// Segments that start on a transparent point are not searched for crossings.
					if (!firstLineData.Points[i].Color.Equals(Color.Transparent) &&
						Intersection(
						firstLineData.Points[i].Point,
						firstLineData.Points[i + 1].Point,
						secondLineData.Points[j].Point,
						secondLineData.Points[j + 1].Point,
						out intersec) &&
						intersected.Add(intersec))
					{
						intersections.Add(intersec);
						isVerticalCrossing.Add(intersec, secondLineData.Points[j].Point.X == secondLineData.Points[j + 1].Point.X);
					}
				}
				// Orders crossings by X and then Y.
				intersections.Sort(comparer);
				var muttedPolyline = new List<PolylinePoint>(firstLineData.Points);
				for (int z = 0; z < intersections.Count; z++)
				{
					// Counting from 0, odd crossings insert a transparent point and even ones
					// restore the color. With the start inside, the first crossing makes the count
					// 2 and restores the color at once.
					excludedReelNumber++;
					if (excludedReelNumber % 2 == 0)
					{
						PolylinePoint point = muttedPolyline[i];
						point.Color = Color.Transparent;
						muttedPolyline[i] = point;
						Boolean isVertical;
						if (isVerticalCrossing.TryGetValue(intersections[z], out isVertical))
						{
							if (isVertical)
							{
								// ++i runs before the indexer, so muttedPolyline[i] is the point
								// just after the crossing, reflected across the vertical or
								// horizontal line through the crossing.
								muttedPolyline.Insert(++i,
									new PolylinePoint(new Vector2D(2 * intersections[z].X - muttedPolyline[i].Point.X, muttedPolyline[i].Point.Y), Color.Transparent));
							}
							else
							{
								muttedPolyline.Insert(++i,
									new PolylinePoint(new Vector2D(muttedPolyline[i].Point.X, 2 * intersections[z].Y - muttedPolyline[i].Point.Y), Color.Transparent));
							}
						}
						muttedPolyline.Insert(++i, new PolylinePoint(intersections[z], excludedColor));
					}
					else
					{
						muttedPolyline.Insert(++i, new PolylinePoint(intersections[z], Color.Transparent));
						Boolean isVertical;
						if (isVerticalCrossing.TryGetValue(intersections[z], out isVertical))
						{
							if (isVertical)
							{
								// Here i - 2 is the point just before the crossing, reflected
								// across the crossing line as a transparent point.
								muttedPolyline.Insert(++i, new PolylinePoint(
									new Vector2D(2 * intersections[z].X - muttedPolyline[i - 2].Point.X, muttedPolyline[i - 2].Point.Y), Color.Transparent));
							}
							else
							{
								muttedPolyline.Insert(++i, new PolylinePoint(
									new Vector2D(muttedPolyline[i - 2].Point.X, 2 * intersections[z].Y - muttedPolyline[i - 2].Point.Y), Color.Transparent));
							}
						}
					}
				}
				// The loop bound reads the rebuilt array, and i now sits on the last inserted
				// point, so the next pass starts after it.
				firstLineData = new PolylinePoints(muttedPolyline.ToArray());
			}
			return firstLineData;
		}

		private PointerComparer comparer = new PointerComparer();
		private class PointerComparer : IComparer<Vector2D>
		{
			public int Compare(Vector2D one, Vector2D another)
			{
				if (one.X != another.X)
					return one.X.CompareTo(another.X);
				else
					return one.Y.CompareTo(another.Y);
			}
		}
		private class PointerQualityComparer : IEqualityComparer<Vector2D>
		{
			public bool Equals(Vector2D one, Vector2D another)
			{
				return one.Equals(another);
			}

			public int GetHashCode(Vector2D point)
			{
				// Equality is exact float comparison, so crossings that are only nearly equal stay
				// distinct.
				return point.X.GetHashCode() ^ point.Y.GetHashCode();
			}
		}

		public bool Intersection(Vector2D startA, Vector2D endA, Vector2D startB, Vector2D endB, out Vector2D intersec)
		{
			float adenom = (startA.X - endA.X) * (endB.Y - startB.Y) - (startA.Y - endA.Y) * (endB.X - startB.X);
			float alpha = (startA.X - startB.X) * (endB.Y - startB.Y) - (startA.Y - startB.Y) * (endB.X - startB.X);
			float beta = (startA.X - endA.X) * (startA.Y - startB.Y) - (startA.Y - endA.Y) * (startA.X - startB.X);
			// Parallel segments give a zero denominator; the float division then yields infinity
			// or NaN, the range test fails, and the method returns false.
			float t = alpha / adenom;
			float u = beta / adenom;
			intersec = new Vector2D();
			// For A (0,0)-(2,0) and B (1,-1)-(1,1), the denominator is -4 and alpha and beta are
			// both -2, so t = u = 0.5 and the crossing is (1,0).
			if (t >= 0 && t <= 1 && u >= 0 && u <= 1)
			{
				intersec.X = startA.X + t * (endA.X - startA.X);
				intersec.Y = startA.Y + t * (endA.Y - startA.Y);
				return true;
			}
			return false;
		}

		public static RectangleF BoundingRect(PolylinePoints lineData)
		{
			float maxX, minX, maxY, minY;
			// Seeded from the first point, so an empty line throws.
			maxX = minX = lineData.Points[0].Point.X;
			maxY = minY = lineData.Points[0].Point.Y;
			int count = lineData.Points.Length;
			for (int i = 0; i < count; i++)
			{
				if (lineData.Points[i].Point.X > maxX)
					maxX = lineData.Points[i].Point.X;
				if (lineData.Points[i].Point.X < minX)
					minX = lineData.Points[i].Point.X;
				if (lineData.Points[i].Point.Y > maxY)
					maxY = lineData.Points[i].Point.Y;
				if (lineData.Points[i].Point.Y < minY)
					minY = lineData.Points[i].Point.Y;
			}
			return new RectangleF(minX, minY, maxX - minX, maxY - minY);
		}

		public static bool InBounding(Vector2D point, RectangleF bounding)
		{
			// The comparisons are strict, so points on the edge count as outside.
			return point.X > bounding.X && point.X < bounding.X + bounding.Width &&
				point.Y > bounding.Y && point.Y < bounding.Y + bounding.Height;
		}
	}
}
