/*
 * One polyline, kept as the array of points passed in.
 */
namespace Evtero.Polyline;

public struct PolylinePoints
{
  public readonly PolylinePoint[] Points;
  
  public PolylinePoints(params PolylinePoint[] args)
  {
    Points = args;
  }
}
