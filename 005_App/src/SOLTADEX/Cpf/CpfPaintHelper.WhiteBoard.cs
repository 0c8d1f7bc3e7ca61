using System;
using CPF;
using CPF.Drawing;
using SOLTADEX.Passive;
using SOLTADEX.Passive.WhiteBoard;
using CPF.Imaging;
using System.IO;
using ESBasic;

namespace SOLTADEX.Cpf
{
    public partial class CpfPaintHelper
    {
        /// <summary>
        ///  获取当前页面的图片
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>
        public SoltadexImage GetCurrentPageImage(DynamicWhiteBoardConnector connector)
        {
            // The bitmap is sized to the current page boundary, so the whole page fits.
            var rect = connector.CurrentWork.CurrentPage.GetBoundary();
            CPF.Drawing.Bitmap CurrentBitmap = new Bitmap(rect.Width, rect.Height);
            using (var CurrentGraph = DrawingContext.FromBitmap(CurrentBitmap))
            {
                // A null page argument is passed to DrawPage.
                connector.DrawPage((ISysRender)new CanvasRendering.SysRenderAdapter(CurrentGraph), new int?());
            }

            return new SoltadexImage() { Target = CurrentBitmap, Size = new System.Drawing.Size(CurrentBitmap.Width, CurrentBitmap.Height) };
        }
    }
}
