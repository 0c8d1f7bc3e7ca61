/*
 * A tool that paints nothing, which PaintViewController registers for ViewType.None.
 */
using SOLTADEX.Passive;
using SOLTADEX.Paint;

namespace PaintViews
{
    internal class PlaceholderView : ViewBases.ToolBase
    {

		public PlaceholderView(IPage page,IPaintPanel paintPanel) :
			base(page,paintPanel)
        {
        }

		public override void Draw(ISysRender render)
		{
		}
	}
}
