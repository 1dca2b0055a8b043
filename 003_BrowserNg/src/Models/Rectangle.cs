/*
 * Immutable float rectangle given as left, top, width and height; BrowserDialogValidator requires
 * a width and height of at least 1.
 */
namespace Browser.Ng.Models
{
  public class Rectangle
  {
    public readonly float Left;
    public readonly float Top;
    public readonly float Width;
    public readonly float Height;

    public Rectangle(float left, float top, float width, float height)
    {
      Left   = left;
      Top    = top;
      Width  = width;
      Height = height;
    }
  }
}
