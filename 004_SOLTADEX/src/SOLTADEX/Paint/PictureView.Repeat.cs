/*
 * A picture shape that stores the raw image bytes and builds the decoded image from them only when
 * first needed, through GlobalUtil.ImageConverter. Rotating turns the decoded image and encodes it
 * again, so the image and the bytes stay in step.
 */
using System;
using SOLTADEX.Passive;
using System.Drawing;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class PictureView : BaseRectangleView
    {
        #region 公共属性

        public override ViewType ViewType
        {
            get { return ViewType.Picture; }
        }

        byte[] imageData;
        /// <summary>
        /// 图片数据
        /// </summary>
        public byte[] ImageData
        {
            get { return imageData; }
            set { this.imageData = value; }
        }

        SoltadexImage image;
        /// <summary>
        /// 图片数据转换后的图片格式
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public SoltadexImage Image
        {
            get
            {
                // The image is decoded only once; later reads return the cached image. With no
                // bytes, the result is null.
                if (this.image == null && this.imageData != null)
                {
                    this.image = GlobalUtil.ImageConverter.ConvertBytesToImage(this.imageData);
                }

                return image;
            }
        }

        #endregion 公共属性

        #region 构造函数

        public PictureView():base()
        {

        }

        #endregion 构造函数

        public override void Draw(ISysRender g)
        {
            // Without image data nothing is drawn, not even the border.
            if (this.Image == null)
            {
                return;
            }

            g.DrawRectangle(this.LineColor, this.Rectangle, this.LineWidth, this.LineDash);
            g.DrawImage(this.Image, this.Rectangle);

            //先绘制图片，再绘制边框
            this.DrawBoundaryOnSelected(g);

        }

        public override void Dispose()
        {
            base.Dispose();
            // Only the decoded image is dropped. ImageData stays, so the next read of Image
            // decodes it again.
            this.image = null;
        }

        /// <summary>
        /// 旋转指定的View
        /// </summary>
        public override void Rotate(RotateAngle angle)
        {
            base.Rotate(angle);//先执行子类基类操作。

            //因为图片经过变形后会模糊，所以还是要子类做具体操作
            this.image = GlobalUtil.ImageConverter.RotateImage(this.Image, (int)angle);
            // Encoding again keeps ImageData, the form that goes to JSON because Image is ignored
            // there, matching the rotated picture.
            this.imageData = GlobalUtil.ImageConverter.ConvertImageToBytes(this.image);
        }
    }
}
