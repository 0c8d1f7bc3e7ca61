/*
 * Shows an animated picture in a chat bubble and steps through its frames. The constructor reads
 * frame 0 for the size and the first delay, so the frame list must hold at least one frame. A
 * caller reports passing time through AdvanceFrame, which moves currentFrameIndex, and Render then
 * draws whichever frame that index points to, scaled to imageSize.
 */
using Telrorix.ChatRendering;
using System.Drawing;

namespace App.ChatItems.Gif
{
  internal class GifChatItem : BaseChatItem
  {
    private GifImage gifImage;
    /// <summary>
    /// Delay of the frame now shown, in whole milliseconds; a zero delay makes the next
    /// AdvanceFrame call switch frames.
    /// </summary>
    private int currentFrameDelay;
    private Size imageSize;
    private int currentFrameIndex;
    private int elapsedTime;

    public GifChatItem(IRender render, IRenderDataProvider dataProvider, int surfaceWidth, string messageID, string speakerID, bool isMe, bool showSpeakerName, GifImage gifImage)
        : base(render, dataProvider, surfaceWidth, messageID, speakerID, isMe, showSpeakerName)
    {
        this.gifImage = gifImage;
        GifFrame first = gifImage.Frames[0];
        this.imageSize = ChatRenderHelper.GetBitmapMaxSize(new Size((int)first.Width, (int)first.Height), RenderSettings.MaxImageWidth);
        this.currentFrameDelay = (int)first.Delay.TotalMilliseconds;
    }

    public override ChatMessageType ChatMessageType
    {
      get
      {
        return ChatMessageType.Gif;
      }
    }

    public override void Render(ISysRender g, int offsetY)
    {
      base.Render(g, offsetY);
      Rectangle imageRect = new Rectangle(MainBody.X, MainBody.Y + offsetY, imageSize.Width, imageSize.Height);
      object img = gifImage.Frames[currentFrameIndex].Img;
      g.DrawImage(img, imageRect);
    }

    protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
    {
      // The body is never shorter than the avatar; a shorter frame is drawn at the top of the
      // taller body.
      if (imageSize.Height < RenderSettings.AvatarSize.Height)
      {
        return new Size(imageSize.Width, RenderSettings.AvatarSize.Height);
      }
      return imageSize;
    }

    /// <summary>
    /// Returns true only when the shown frame changed. Example: with a 100 ms delay, three calls of
    /// 40 give totals 40, 80 and 120, so only the third call switches; the extra 20 ms is dropped
    /// because the total restarts at 0.
    /// </summary>
    public bool AdvanceFrame(int elapsed)
    {
      elapsedTime += elapsed;
      bool frameChanged = elapsedTime >= currentFrameDelay;
      // A single-frame picture never switches, however much time has passed.
      if (gifImage.Frames.Count == 1)
      {
        frameChanged = false;
      }
      if (frameChanged)
      {
        // After the last frame the index wraps back to frame 0, so the animation loops without
        // end.
        currentFrameIndex = currentFrameIndex < gifImage.Frames.Count - 1 ? currentFrameIndex + 1 : 0;
        GifFrame gifFrame = gifImage.Frames[currentFrameIndex];
        currentFrameDelay = (int) gifFrame.Delay.TotalMilliseconds;
        elapsedTime = 0;
      }
      return frameChanged;
    }
  }
}
