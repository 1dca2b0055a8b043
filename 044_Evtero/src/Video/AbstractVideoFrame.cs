/*
 * Abstract base for video frames that exposes only a public texture field for callers to set and
 * read.
 */
using Evtero.Graphics;

namespace Evtero.Video
{
  public abstract class AbstractVideoFrame
  {
    public Texture2D FrameTexture;
  }
}
