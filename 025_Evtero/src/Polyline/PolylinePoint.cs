/*
 * Vertex of a polyline: a position and a color, which is white when not given.
 */
namespace Evtero.Polyline;

public struct PolylinePoint
{
  public Vector2D Point;
  public Color Color;
  
  public PolylinePoint(Vector2D point) : this(point, Color.White)
  {
  }
  
  public PolylinePoint(Vector2D point, Color color)
  {
    Point = point;
    Color = color;
  }
}
