/*
 * Reports the new current page by its index rather than by page ID; the index defaults to 0 until
 * set.
 */
namespace SOLTADEX.Paint
{
	/// <summary>
	/// 当前白板发生改变（用户请求切换到下一页或上一页）。
	/// </summary>
	public class CurrentPageIndexChangedContract
	{
		public CurrentPageIndexChangedContract()
		{
		}

		public CurrentPageIndexChangedContract(int pageIndex)
		{
			this.PageIndex = pageIndex;
		}

		private int pageIndex;    
		
		/// <summary>
		/// 新的当前页面的Index。
		/// </summary>
		public int PageIndex
		{                                                   
			get{ return pageIndex;  }
			set{ pageIndex = value; }
		}		
	}
}
