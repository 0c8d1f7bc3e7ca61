/*
 * Holds one animation frame: its image, display delay and size.
 */
using System;

namespace Telrorix.ChatRendering
{
  public class GifFrame
  {
    public object Img { get; set; }

    public TimeSpan Delay { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }
  }
}
