/*
 * Immutable pair of float width and height, set in the constructor.
 */
namespace Browser.Ng.Models
{
  public class Size
  {
    public readonly float Width;
    public readonly float Height;

    public Size(float width, float height)
    {
      Width  = width;
      Height = height;
    }
  }
}
