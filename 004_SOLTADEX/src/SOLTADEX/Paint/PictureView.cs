/*
 * A picture shape that holds both the image bytes and a decoded image, and converts between them
 * through GlobalUtil.UiDispatcher. When built from an image, it encodes the bytes at once. When
 * loaded from bytes, it decodes the image on the first read and caches it.
 */
using SOLTADEX.Passive;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Paint
{
	[Serializable]
	public class PictureView : BaseRectangleView
	{
		private byte[] imgData;
		private SoltadexImage img;

		public override ViewType ViewType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return ViewType.Picture;
			}
		}

		public byte[] ImageData
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.imgData;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.imgData = value;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public SoltadexImage Image
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				SoltadexImage result;
				// The cache is filled only from bytes that are not null. With neither bytes nor
				// image, the result stays null and Draw skips the shape.
				if (this.img == null)
				{
					if (this.imgData != null)
					{
						this.img = GlobalUtil.UiDispatcher.ConvertBytesToImage(this.imgData);
					}
					result = this.img;
				}
				else
				{
					result = this.img;
				}
				return result;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PictureView()
		{
		}

		public PictureView(SoltadexImage image) : this(image, new Point(0, 0))
		{
		}

		/// <summary>
		/// The box takes the image's own size. For example, a 64×48 image at (10,10) fills (10,10)
		/// to (74,58). A null image throws here when its Size is read.
		/// </summary>
		public PictureView(SoltadexImage image, Point location) : this(new Rectangle(location, image.Size), image)
		{
		}

		/// <summary>
		/// The picture keeps the image and its bytes, which are what goes over the network.
		/// </summary>
		public PictureView(Rectangle rectangle, SoltadexImage image) : base(rectangle)
		{
			this.img = image;
			this.imgData = GlobalUtil.UiDispatcher.ConvertImageToBytes(image);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Draw(ISysRender g)
		{
			if (this.Image == null)
			{
				return;
			}
			g.DrawRectangle(this.LineColor, this.Rectangle, this.LineWidth, this.LineDash);
			g.DrawImage(this.Image, this.Rectangle);
			this.DrawBoundaryOnSelected(g);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Dispose()
		{
			base.Dispose();
			// The bytes are kept, so the image can be decoded again afterwards.
			this.img = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Rotate(RotateAngle angle)
		{
			base.Rotate(angle);
			// Reading through Image makes a view that has only bytes decode its image before
			// rotating. The image is then encoded again so imgData matches.
			this.img = GlobalUtil.UiDispatcher.RotateImage(this.Image, (int)angle);
			this.imgData = GlobalUtil.UiDispatcher.ConvertImageToBytes(this.img);
		}
	}
}
