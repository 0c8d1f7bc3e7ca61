/*
 * Asks for every item on one page to be removed; the page number is its only field and defaults to
 * 0.
 */
namespace SOLTADEX.Paint
{
	/// <summary>
	/// 通知当前domains，清空本Page上所有的Views。
	/// </summary>
	public class ClearPageContract
	{
		public ClearPageContract()
		{
		}

		public ClearPageContract(int pageID)
		{
			this.PageID = pageID;
		}

		private int pageID;    
		
		/// <summary>
		/// Page ID
		/// </summary>
		public int PageID                                      // Page ID
		{                                                   
			get{ return pageID;  }
			set{ pageID = value; }
		}		
	}
}
