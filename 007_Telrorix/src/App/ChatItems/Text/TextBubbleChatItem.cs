/*
 * Draws a call record as a bubble holding a call icon beside a line of text. The constructor picks
 * the audio-call or video-call icon from the data provider. The size measure reserves room for the
 * text, the icon and padding, and Render puts the icon after the text when IsMe is set and before
 * it otherwise.
 */
using Telrorix.ChatRendering;
using System.Drawing;

namespace App.ChatItems.Text
{
  internal class TextBubbleChatItem : BaseChatItem
  {
    private string text;
    private int innerPadding;
    private Size textSize;
    private object emotionImage;

    public TextBubbleChatItem(IRender render, IRenderDataProvider dataProvider, int surfaceWidth, string messageID, string speakerID, bool isMe, bool showSpeakerName, string text, bool isAudioCommunicate)
        : base(render, dataProvider, surfaceWidth, messageID, speakerID, isMe, showSpeakerName)
    {
        this.text = text;
        // Fixed gap in pixels between the bubble edge and its content on every side.
        this.innerPadding = 6;
        this.emotionImage = isAudioCommunicate ? dataProvider.GetImageOfAudioCall() : dataProvider.GetImageOfVideoCall();
    }

    public override ChatMessageType ChatMessageType
    {
      get
      {
        return ChatMessageType.Media;
      }
    }

    protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
    {
      textSize = this.basicRender.ComputeStringRenderSize(text, RenderSettings.TextFontSize, MainBodyMaxWidth);
      // Example: an 80x18 text with a 20-pixel-wide icon gives 80 + 12 + 20 = 112 by 18 + 12 = 30.
      return new Size(textSize.Width + 2 * innerPadding + RenderSettings.TextEmotionSize.Width, textSize.Height + 2 * innerPadding);
    }

    public override void Render(ISysRender g, int offsetY)
    {
      base.Render(g, offsetY);
      Color bgColor = RenderSettings.GetTextBackColor(this.IsMe);
      // The pointer triangle is shifted by offsetY like the body, so both scroll together.
      g.FillTriangle(bgColor, new Point(this.Triangle[0].X, this.Triangle[0].Y + offsetY), new Point(this.Triangle[1].X, this.Triangle[1].Y + offsetY), new Point(this.Triangle[2].X, this.Triangle[2].Y + offsetY));
      Rectangle rect = new Rectangle(MainBody.X, MainBody.Y + offsetY, MainBody.Width, MainBody.Height);
      this.FillRectangle(g, bgColor, rect, RenderSettings.BorderWidth);

      int textOffsetX = 0;
      int emotionOffsetX = 0;
      // For own messages the text starts at the left and the icon follows at textSize.Width;
      // otherwise the text shifts right by the icon width plus 2 and the icon moves back by the
      // same amount. With a 20-pixel icon, the icon lands at X+6 and the text at X+28.
      if (this.IsMe)
      {
        emotionOffsetX = textSize.Width;
      }
      else
      {
        textOffsetX = RenderSettings.TextEmotionSize.Width + 2;
        emotionOffsetX = -textOffsetX;
      }

      Point mainBodyContentPos = new Point(this.MainBody.X + innerPadding + textOffsetX, this.MainBody.Y + innerPadding + offsetY);
      Color textColor = RenderSettings.GetTextFontColor(this.IsMe);
      Rectangle emotionRect = new Rectangle(new Point(mainBodyContentPos.X + emotionOffsetX, mainBodyContentPos.Y), RenderSettings.TextEmotionSize);
      DrawImage(g, emotionImage, emotionRect);
      g.RenderTextEmotion(bgColor, textColor, mainBodyContentPos, RenderSettings.TextFontName, RenderSettings.TextFontSize, RenderSettings.TextEmotionSize, MainBodyMaxWidth, text, null);
    }

    public override bool OnMouseDown(bool isLeftButton, int offsetY, Point location)
    {
      return base.OnMouseDown(isLeftButton, offsetY, location);
    }
  }
}
