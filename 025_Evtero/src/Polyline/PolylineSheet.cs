/*
 * A set of polylines, kept as the PolylinePoints array passed in.
 */
namespace Evtero.Polyline;

public class PolylineSheet
{
  public readonly PolylinePoints[] Lines;
  
  public PolylineSheet(params PolylinePoints[] args)
  {
    Lines = args;
  }
}
