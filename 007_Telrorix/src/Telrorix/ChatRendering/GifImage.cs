/*
 * Holds a picture's frames as an ordered list, played in order.
 */
using System.Collections.Generic;

namespace Telrorix.ChatRendering
{
  public class GifImage
  {
    public List<GifFrame> Frames { get; } = new List<GifFrame>();
  }
}
