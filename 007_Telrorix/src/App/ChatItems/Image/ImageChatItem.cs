/*
 * Shows a still picture in a chat bubble at a size capped when the item is built, and marks the
 * picture when sending it has failed. The progress observer is optional.
 */
using ESFramework;
using Telrorix.ChatRendering;
using System.Drawing;

namespace App.ChatItems.Image
{
  internal class ImageChatItem : BaseChatItem
  {
    private IProgressObserverable progressObserverable;
    private object image;
    private Size imageSize;

    public object GetImage()
    {
      return this.image;
    }

    public ImageChatItem(IRender render, IRenderDataProvider dataProvider, int surfaceWidth, string messageID, string speakerID, bool isMe, bool showSpeakerName, object image, Size imageSize, IProgressObserverable progressObserverable)
        : base(render, dataProvider, surfaceWidth, messageID, speakerID, isMe, showSpeakerName)
    {
        this.image = image;
        // Pictures wider or taller than MaxImageWidth are shown scaled down, keeping the ratio.
        this.imageSize = ChatRenderHelper.GetBitmapMaxSize(imageSize, RenderSettings.MaxImageWidth);
        this.progressObserverable = progressObserverable;
    }

    public override ChatMessageType ChatMessageType
    {
      get
      {
        return ChatMessageType.Image;
      }
    }

    public override void Render(ISysRender g, int offsetY)
    {
      base.Render(g, offsetY);
      Rectangle imageRect = new Rectangle(this.MainBody.X, this.MainBody.Y + offsetY, this.imageSize.Width, this.imageSize.Height);
      g.DrawImage(this.image, imageRect);
      // Without an observer there is no send state to show, so the picture is drawn alone.
      if (this.progressObserverable == null)
      {
        return;
      }
      if (this.progressObserverable.ProgressState == ProgressState.FAILED)
      {
        this.DrawImageOfSendFailed(g, offsetY);
      }
    }

    protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
    {
      // The body is at least as tall as the avatar: a 200x30 picture with a 40-pixel-high avatar
      // yields a 200x40 body, and the picture sits at its top.
      if (imageSize.Height < RenderSettings.AvatarSize.Height)
      {
        return new Size(imageSize.Width, RenderSettings.AvatarSize.Height);
      }
      return imageSize;
    }
  }
}
